<%@ Page Language="C#" Inherits="help, Part005" %>
<html><head><meta charset="utf-8"/><title>帮助</title></head>
<body>
<div>您现的位置：<a href="Default.aspx">首页</a> &gt;&gt; 帮助</div>
<h3>读者</h3>
<ul>
<li>查找图书：在<a href="BookList.aspx">查找图书</a>中按书名、作者、ISBN或分类查找，点“详情”看简介、馆藏情况和读者评价。</li>
<li>预约：<a href="Login.aspx">登录</a>后在图书列表或详情中点“预约”；在<a href="AppointBooks.aspx">我的预约</a>中可以删除预约。</li>
<li>评论：登录后在图书或电子资源详情的“读者评价”中打分并写下文字评论。</li>
<li>读者中心：登录后可以查看当前借阅、借阅历史、预约、日志和评论，修改个人资料和密码，上传电子资源。</li>
<li><a href="eSourceList.aspx">电子资源</a>：登录后可以下载附件。</li>
</ul>
<h3>管理员</h3>
<ul><li>从<a href="Admin/Login.aspx">管理登录</a>进入，用左边的菜单选择借还、编目、统计和设置。</li></ul>
</body></html>
