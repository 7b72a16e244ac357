<%@ Page Language="C#" Inherits="Users_eSourceList, Part003" %>
<html><head><meta charset="utf-8"/><title>电子资源</title></head>
<body>
<%= PgTxt %>
</body></html>
