<%@ Page Language="C#" Inherits="Admin_NewsList, Part008" %>
<html><head><meta charset="utf-8"/><title>新闻通知管理</title></head>
<body>
<%= PgTxt %>
</body></html>
