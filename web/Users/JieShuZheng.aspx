<%@ Page Language="C#" Inherits="Users_JieShuZheng, Part003" %>
<html><head><meta charset="utf-8"/><title></title>
<script>
var printWin;
// the card numbers of the list go to the barcode page, which calls opener.inputData() when its table is ready
function printJSZ() { printWin = window.open('../Admin/MakeBarcode2.aspx?type3=1&type2=1&printtype=1'); }
function inputData() {
  var t = printWin.document.getElementById('sframe').contentWindow.document.getElementById('maintable');
  var list = document.getElementById('maintable');
  if (!list) return;
  for (var i = 1; i < list.rows.length; i++) {
    var c = list.rows[i].cells;
    if (c[2].innerText == '无') continue;
    var r = t.insertRow(-1);
    r.insertCell(0).innerText = c[2].innerText;
    r.insertCell(1).innerText = c[0].innerText + c[1].innerText;
  }
}
</script>
</head>
<body>
<%= PgTxt %>
</body></html>
