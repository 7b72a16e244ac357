<%@ Page Language="C#" Inherits="Users_Top, Part007" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
