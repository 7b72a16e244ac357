<%@ Page Language="C#" Inherits="NewsList, Part002" %>
<html><head><meta charset="utf-8"/><title>通知新闻</title></head>
<body>
<div><%= PathStr %></div>
<%= PgTxt %>
</body></html>
