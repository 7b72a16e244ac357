<%@ Page Language="C#" Inherits="newscontent, Part005" %>
<html><head runat="server"><meta charset="utf-8"/><title>新闻</title></head>
<body>
<div><%= PathStr %></div>
<h2><%= NewsTitle %></h2>
<div><%= NewsDwName %> <%= NewsUpTime %></div>
<div id="content"><%= NewsContent %></div>
</body></html>
