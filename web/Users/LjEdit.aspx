<%@ Page Language="C#" Inherits="Users_LjEdit, Part003" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
</body></html>
