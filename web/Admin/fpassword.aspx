<%@ Page Language="C#" Inherits="Admin_fpassword, Part008" %>
<html><head><meta charset="utf-8"/><title>找回密码</title></head>
<body>
<form method="post" action="fpassword.aspx">
<div>地区：<input type="text" name="diqu"/></div>
<div>学校名称：<input type="text" name="dwname"/></div>
<div><input type="submit" name="tj" value="找回密码"/> <a href="Login.aspx">返回登录</a></div>
</form>
<div><%= PgTxt %></div>
</body></html>
