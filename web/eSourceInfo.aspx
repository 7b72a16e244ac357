<%@ Page Language="C#" Inherits="BookInfo, Part005" %>
<html><head><meta charset="utf-8"/><title>电子资源详情</title></head>
<body>
<div><%= PathStr %></div>
<div id="classtree"><%= ClassText %></div>
<%= PgTxt %>
</body></html>
