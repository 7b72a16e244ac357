<%@ Page Language="C#" Inherits="BookInfo, Part002" %>
<html><head><meta charset="utf-8"/><title>图书详情</title></head>
<body>
<div><%= PathStr %></div>
<div id="classtree"><%= ClassText %></div>
<%= PgTxt %>
</body></html>
