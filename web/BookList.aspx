<%@ Page Language="C#" Inherits="BookList, Part005" %>
<html><head><meta charset="utf-8"/><title>查找图书</title></head>
<body>
<div><%= PathStr %></div>
<div id="classtree"><%= ClassText %></div>
<%= PgTxt %>
<%= ShowClass("") %>
</body></html>
