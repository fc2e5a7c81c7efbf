<%@ Language=VBScript %>
<%
Dim conn, rs
Set conn = Server.CreateObject("ADODB.Connection")
conn.Open "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" & Server.MapPath("sample.mdb")
Set rs = Server.CreateObject("ADODB.Recordset")
rs.Open "SELECT name FROM people", conn
Do While Not rs.EOF
  Response.Write rs("name") & "<br>"
  rs.MoveNext
Loop
rs.Close
conn.Close
Set rs = Nothing
Set conn = Nothing
%>
