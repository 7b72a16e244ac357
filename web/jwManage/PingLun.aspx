<%@ Page Language="C#" Inherits="PingLun, Part007" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
