<%@ Page Language="C#" Inherits="_Default, Part005" %>
<html><head><meta charset="utf-8"/><title>图书馆</title></head>
<body>
<div><a href="Login.aspx">读者登录</a> | <a href="Users/Default.aspx">读者中心</a> | <a href="Admin/Login.aspx">管理登录</a> | <a href="NewsList.aspx">新闻</a> | <a href="eSourceList.aspx">电子资源</a> | <a href="help.aspx">帮助</a></div>
<%= ShowSearchBox() %>
<h3>新书</h3><div id="newbooks"><%= ShowSomeBook(1, 8, 8) %></div>
<h3>借阅最多</h3><div id="hotbooks"><%= ShowSomeBook(2, 8, 8) %></div>
<h3>预约最多</h3><div id="wantbooks"><%= ShowSomeBook(3, 8, 8) %></div>
<h3>新闻</h3><ul id="news"><%= ShowNews() %></ul>
<h3>分类</h3><div id="classes"><%= ShowClass() %></div>
<%= PgTxt %>
</body></html>
