<%@ Page Language="C#" Inherits="MakeBarcode, Part008" %>
