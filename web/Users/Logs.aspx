<%@ Page Language="C#" Inherits="Users_Logs, Part003" %>
<html><head><meta charset="utf-8"/><title>我的日志</title></head>
<body>
<%= PgTxt %>
</body></html>
