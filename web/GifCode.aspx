<%@ Page Language="C#" Inherits="GifCode, Part002" %>
