<%@ Page Language="C#" Inherits="redbook, Part004" %>
<html><head><meta charset="utf-8"/><title>图书催还</title></head>
<body>
<%= PgTxt %>
</body></html>
