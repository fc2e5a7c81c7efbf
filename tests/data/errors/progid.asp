<%
Dim o
Set o = Server.CreateObject("No.Such.Thing")
o.Go
%>
