<%@ Page Language="C#" Inherits="Users_Left, Part007" %>
<html><head><meta charset="utf-8"/></head>
<body>
<%= PgTxt %>
<div id="menu">
<div class="b"><a href="Main.aspx" target="main">首页</a></div>
<b>学校</b>
<div class="b"><a href="../System/SchoolList.aspx" target="main">学校列表</a></div>
<div class="b"><a href="AdminUser.aspx" target="main">管理员</a></div>
<b>统计</b>
<div class="b"><a href="SchCount.aspx" target="main">流通统计</a></div>
<div class="b"><a href="SchCountZh.aspx" target="main">综合统计</a></div>
<div class="b"><a href="SchCountMon.aspx" target="main">月统计</a></div>
<div class="b"><a href="CountNow.aspx" target="main">现状统计</a></div>
<b>新闻与评论</b>
<div class="b"><a href="NewsList.aspx" target="main">系统新闻</a></div>
<div class="b"><a href="NewsEdit.aspx" target="main">发布新闻</a></div>
<div class="b"><a href="PingLun.aspx" target="main">评论管理</a></div>
<div class="b"><a href="../Admin/Login.aspx?act=logout" target="_parent">退出</a></div>
</div>
</body></html>
