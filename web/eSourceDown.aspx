<%@ Page Language="C#" Inherits="eSourceDown, Part005" %>
