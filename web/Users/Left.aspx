<%@ Page Language="C#" Inherits="Users_Left, Part003" %>
<html><head><meta charset="utf-8"/></head>
<body>
<p><%= WellcomeTxt %></p>
<ul id="menu">
<li><a href="mybook.aspx" target="main">当前借阅</a></li>
<li><a href="yybook.aspx" target="main">我的预约</a></li>
<li><a href="historybook.aspx" target="main">借阅历史</a></li>
<li><a href="Logs.aspx" target="main">我的日志</a></li>
<li><a href="PinLun.aspx" target="main">我的评论</a></li>
<li><a href="StudentInfo.aspx" target="main">个人资料</a></li>
<li><a href="SetPassword.aspx" target="main">修改密码</a></li>
<li><a href="eSourceUp.aspx" target="main">上传电子资源</a></li>
<li><a href="eSourceList.aspx?stype=1" target="main">我的电子资源</a></li>
<li><a href="../BookList.aspx" target="_parent">查找图书</a></li>
<li><a href="../Login.aspx?act=logout" target="_parent">退出</a></li>
</ul>
</body></html>
