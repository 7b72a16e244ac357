<%@ Page Language="C#" Inherits="Login, Part002" %>
<html><head><meta charset="utf-8"/><title>读者登录</title></head>
<body>
<%= PgTxt %>
</body></html>
