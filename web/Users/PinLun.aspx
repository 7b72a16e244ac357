<%@ Page Language="C#" Inherits="Users_PinLun, Part003" %>
<html><head><meta charset="utf-8"/><title>我的评论</title></head>
<body>
<%= PgTxt %>
</body></html>
