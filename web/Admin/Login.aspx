<%@ Page Language="C#" Inherits="Login, Part004" %>
<html><head><meta charset="utf-8"/><title>图书管理系统登录</title></head>
<body>
<%= PgTxt %>
</body></html>
