<%@ Page Language="C#" Inherits="Users_yybook, Part003" %>
<html><head><meta charset="utf-8"/><title>我的预约</title></head>
<body>
<%= PgTxt %>
</body></html>
