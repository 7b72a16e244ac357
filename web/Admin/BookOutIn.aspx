<%@ Page Language="C#" Inherits="BookOutIn, Part004" %>
<html><head><meta charset="utf-8"/><title>图书借还</title>
<script>
// Enter in a 藏书号 box: the worker lends or returns the copy in the hidden iframe
function doKey(e, n) {
  if ((e.keyCode || e.which) != 13) return;
  var t = document.getElementById('tCode' + n);
  var v = t.value.replace(/^\s+|\s+$/g, '');
  t.value = '';
  if (v != '') document.getElementById('bookoutin').src = 'BooksServicesBook.aspx?readerid=<%= readerid %>&tCode=' + encodeURIComponent(v);
}
function fillRow(row, a, n) {
  for (var i = 0; i < n; i++) row.insertCell(i).innerHTML = a[i] || '';
}
// one result of the worker: a '|'-separated row of #InOut
function showresult3(str, n) {
  fillRow(document.getElementById('InOut').insertRow(-1), str.split('|'), n);
}
// the reader's loans and reservations: '+'-separated records rebuild #inputTable
function showresult2(str, n) {
  var tb = document.getElementById('inputTable');
  while (tb.rows.length > 1) tb.deleteRow(1);
  var r = str.split('+');
  for (var j = 0; j < r.length; j++)
    if (r[j] != '') fillRow(tb.insertRow(-1), r[j].split('|'), n);
}
window.onload = function () {
  var f = document.getElementById('bookoutin');
  if (f) f.src = 'BooksServicesBook.aspx?readerid=<%= readerid %>';
  var t = document.getElementById('tCode0') || document.getElementById('readcode');
  if (t) t.focus();
};
</script></head>
<body>
<%= PgTxt %>
</body></html>
