<%@ Language=VBScript %>
<% Option Explicit
Dim x, y, arr(3), fso
x = 1 + 2 * 3
If x > 5 Then
  Response.Write "big " & x
ElseIf x = 5 Then
  Response.Write "five"
Else
  Response.Write "small"
End If
For y = 0 To 3
  arr(y) = y * 2
Next
Function Twice(n)
  Twice = n * 2
End Function
Sub Hello(name)
  Response.Write "Hello " & name
End Sub
Call Hello("you")
Set fso = Server.CreateObject("Scripting.FileSystemObject")
%>
<html><body><p><%= Twice(x) %></p></body></html>
