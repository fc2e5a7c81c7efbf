<%
Option Explicit
Const LIMIT = 3
Dim i, total, word, list, item, d
On Error Resume Next
Randomize
total = 0
Select Case LIMIT
  Case 1, 2
    word = "few"
  Case Else
    word = "many"
End Select
Do While total < LIMIT
  total = total + 1
Loop
Do
  total = total - 1
Loop Until total = 0
While total < 2
  total = total + 1
Wend
If total = 2 Then word = word & "!" Else word = ""
list = Array(1, 2, 3)
For Each item In list
  If item > 1 Then Exit For
Next
For i = 10 To 0 Step -2
  total = total + i Mod 3
Next
If i =< total Then Response.Write "low"
Set d = Server.CreateObject("Scripting.Dictionary")
With d
  .Add "k", word
End With
total = (total ^ 2) \ 2 + Len(word) - Not True Or False And (i <> 1) Xor (i >= 2)
Erase list
On Error GoTo 0
Response.Write word & total
Response.Write "<p>" & (total - 5) * 2 & (Not d Is Nothing) & "</p>"
Response.Write LIMIT - (i - total)
%>
