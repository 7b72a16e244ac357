<%@ Page Language="C#" Inherits="BookList, Part002" %>
<html><head><meta charset="utf-8"/><title>电子资源</title></head>
<body>
<div><%= PathStr %></div>
<div id="classtree"><%= ClassText %></div>
<%= PgTxt %>
</body></html>
