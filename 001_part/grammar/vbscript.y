/*
 * VBScript grammar of the five conversion passes (ExpressionParser/ParserTables,
 * DefinitionParser/ShiftReduceParser, ExpressionParser2/SemanticActionParser,
 * TableParser/ScriptPass, Parser/Parser2).
 *
 * The rule numbers are the "case N:" numbers of the parsers' reduce actions, so every rule
 * carries its number in a comment and the rules stand in that order. gen-tables checks the
 * numbers against bison's and fails on any difference.
 *
 * This file is the numbering of Parser and Parser2 (the last pass). The other eight parsers act
 * on the same rules with one more rule, marked "A-only" below, so that from there on their
 * numbers are one higher (Parser's rule 39 is their rule 40, and so on).
 *
 * Token codes: the 70 named tokens are declared in the order of the parsers' symbol-code
 * fields (field 1 = AND = 257, ..., field 70 = EXPLICIT = 326); field 71 is the error token
 * (256). Single characters (newline 10, ':' '.' ',' '(' ')' and the operators) are their own
 * codes, as the lexers return them.
 *
 * Regenerate 001_part/src/ParserTablesData.cs with:  001_part/grammar/gen-tables
 * (needs bison; Debian package "bison").
 */

%token NEWLINE 10
%token AND 257
%token BYREF 258
%token BYVAL 259
%token CALL 260
%token CASE 261
%token CONST 262
%token DIM 263
%token DO 264
%token EACH 265
%token ELSE 266
%token ELSEIF 267
%token EQ 268
%token EQV 269
%token EXIT 270
%token FOR 271
%token FUNCTION 272
%token GE 273
%token GOTO 274
%token MARKER 275
%token IF 276
%token IMP 277
%token IN 278
%token IS 279
%token LE 280
%token LOOP 281
%token MOD 282
%token NE 283
%token NEXT 284
%token NOT 285
%token ON 286
%token OPTION 287
%token OR 288
%token PRESERVE 289
%token PRIVATE 290
%token PUBLIC 291
%token RANDOMIZE 292
%token REDIM 293
%token REM 294
%token RESUME 295
%token SELECT 296
%token SET 297
%token STEP 298
%token SUB 299
%token THEN 300
%token TO 301
%token UNTIL 302
%token WEND 303
%token WHILE 304
%token XOR 305
%token IDENT 306
%token NUMBER 307
%token TRUE 308
%token FALSE 309
%token NOTHING 310
%token NULL 311
%token EMPTY 312
%token STRING 313
%token CLASS 314
%token NEW 315
%token WITH 316
%token GET 317
%token LET 318
%token PROPERTY 319
%token WITHDOT 320
%token DEFAULT 321
%token RESERVED 322
%token DATE 323
%token END 324
%token ERASE 325
%token EXPLICIT 326

/* Operator precedence of VBScript, lowest first. */
%right BYVAL BYREF
%left IMP
%left EQV
%left XOR
%left OR
%left AND
%right NOT
%left '=' NE '<' '>' LE GE IS
%left '&'
%left '+' '-'
%left MOD
%left '\\'
%left '*' '/'
%right UMINUS
%left '^'

%start program
%%
/*
 * Notes on the rules:
 * - RESERVED is symbol-code field 66, which no lexer returns. Rules built on it are never
 *   reduced; they stand where the action numbers leave a number without a construct, and as the
 *   second rule of the action pairs (96, 98, 198, 200, 202, 206, 242, 249).
 * - A statement "name(x)" is ambiguous between a call or indexed target with one argument
 *   (84/86 args: '(' expr ')') and a call whose first argument is parenthesised
 *   (74 expr: '(' expr ')'). gen-tables settles that reduce/reduce conflict for 84/86 wherever
 *   the next token allows both, so "a(1) = 2" and "f(x)" keep their parentheses while
 *   "f (x) + 1, y" still reads as two arguments. Likewise "With a.b" takes rule 126, not the
 *   member value 87.
 * - A comment ends a line like a line break: the lexers read the rest of the line into the REM
 *   token, so REM is one of the line ends (17).
 * - Parameter lists of Sub and Function reuse the argument-list rules (their actions 216 and
 *   228 pop the list's count again); Property parameter lists are plain lists (252, 253), as no
 *   Property action pops a count. The header's action sets the parser's "declaring" flag, so a
 *   plain name (90) in the list is declared rather than used.
 */

program       : lines                                        ; /* 1 */
lines         : %empty                                       ; /* 2 */
lines         : lines line                                   ; /* 3 */
line          : eol                                          ; /* 4 */
line          : stmt eol                                     ; /* 5 */
stmt          : assign_stmt                                  ; /* 6 */
stmt          : call_stmt                                    ; /* 7 */
stmt          : if_stmt                                      ; /* 8 */
stmt          : for_stmt                                     ; /* 9 */
stmt          : do_stmt                                      ; /* 10 */
stmt          : while_stmt                                   ; /* 11 */
stmt          : select_stmt                                  ; /* 12 */
stmt          : with_stmt                                    ; /* 13 */
stmt          : sub_decl                                     ; /* 14 */
eol           : NEWLINE                                      ; /* 15 */
eol           : ':'                                          ; /* 16 */
eol           : REM                                          ; /* 17 */
line          : error eol                                    ; /* 18 */
reserved      : RESERVED IDENT                               ; /* A-only: rule 19 of the eight parsers with the longer numbering */
stmt          : func_decl                                    ; /* 19 */
stmt          : decl_stmt                                    ; /* 20 */
stmt          : class_decl                                   ; /* 21 */
stmt          : prop_decl                                    ; /* 22 */
stmt          : reserved                                     ; /* 23 */
reserved      : RESERVED AND                                 ; /* 24: no construct, keeps the numbering */
reserved      : RESERVED BYREF                               ; /* 25: no construct, keeps the numbering */
reserved      : RESERVED BYVAL                               ; /* 26: no construct, keeps the numbering */
reserved      : RESERVED CALL                                ; /* 27: no construct, keeps the numbering */
reserved      : RESERVED CASE                                ; /* 28: no construct, keeps the numbering */
reserved      : RESERVED CONST                               ; /* 29: no construct, keeps the numbering */
reserved      : RESERVED DIM                                 ; /* 30: no construct, keeps the numbering */
reserved      : RESERVED DO                                  ; /* 31: no construct, keeps the numbering */
reserved      : RESERVED EACH                                ; /* 32: no construct, keeps the numbering */
reserved      : RESERVED ELSE                                ; /* 33: no construct, keeps the numbering */
reserved      : RESERVED ELSEIF                              ; /* 34: no construct, keeps the numbering */
reserved      : RESERVED EQ                                  ; /* 35: no construct, keeps the numbering */
reserved      : RESERVED EQV                                 ; /* 36: no construct, keeps the numbering */
stmt          : MARKER                                       ; /* 37 */
reserved      : RESERVED EXIT                                ; /* 38: no construct, keeps the numbering */
stmt          : OPTION EXPLICIT                              ; /* 39 */
arglist       : expr                                         ; /* 40 */
arglist       : commas expr                                  ; /* 41 */
arglist       : arglist commas expr                          ; /* 42 */
commas        : ','                                          ; /* 43 */
commas        : commas ','                                   ; /* 44 */
expr          : literal                                      ; /* 45 */
expr          : BYVAL expr                                   ; /* 46 */
expr          : BYREF expr                                   ; /* 47 */
expr          : expr '+' expr                                ; /* 48 */
expr          : expr '-' expr                                ; /* 49 */
expr          : expr '*' expr                                ; /* 50 */
expr          : expr '/' expr                                ; /* 51 */
expr          : expr '>' expr                                ; /* 52 */
expr          : expr '<' expr                                ; /* 53 */
expr          : expr '\\' expr                               ; /* 54 */
expr          : expr '=' expr                                ; /* 55 */
expr          : expr '^' expr                                ; /* 56 */
expr          : expr '&' expr                                ; /* 57 */
expr          : expr NE expr                                 ; /* 58 */
expr          : expr LE expr                                 ; /* 59 */
expr          : expr GE expr                                 ; /* 60 */
expr          : expr AND expr                                ; /* 61 */
expr          : expr OR expr                                 ; /* 62 */
expr          : expr XOR expr                                ; /* 63 */
expr          : expr EQV expr                                ; /* 64 */
expr          : expr IMP expr                                ; /* 65 */
expr          : expr IS expr                                 ; /* 66 */
expr          : expr MOD expr                                ; /* 67 */
expr          : NOT expr                                     ; /* 68 */
expr          : '-' expr %prec UMINUS                        ; /* 69 */
expr          : '+' expr %prec UMINUS                        ; /* 70 */
expr          : new_expr                                     ; /* 71 */
expr          : value                                        ; /* 72 */
expr          : member                                       ; /* 73 */
expr          : '(' expr ')'                                 ; /* 74 */
literal       : NUMBER                                       ; /* 75 */
literal       : STRING                                       ; /* 76 */
literal       : TRUE                                         ; /* 77 */
literal       : FALSE                                        ; /* 78 */
literal       : DATE                                         ; /* 79 */
literal       : EMPTY                                        ; /* 80 */
literal       : NULL                                         ; /* 81 */
literal       : NOTHING                                      ; /* 82 */
args          : '(' arglist ')'                              ; /* 83 */
args          : '(' expr ')'                                 ; /* 84 */
args          : args '(' arglist ')'                         ; /* 85 */
args          : args '(' expr ')'                            ; /* 86 */
member        : obj IDENT                                    ; /* 87 */
member        : obj IDENT '(' ')'                            ; /* 88 */
member        : obj IDENT args                               ; /* 89 */
value         : IDENT                                        ; /* 90 */
value         : IDENT '(' ')'                                ; /* 91 */
value         : IDENT args                                   ; /* 92 */
call_end      : %empty                                       ; /* 93 */
reserved      : RESERVED FOR                                 ; /* 94: no construct, keeps the numbering */
call_stmt     : IDENT args call_end                          ; /* 95 */
call_stmt     : IDENT args RESERVED                          ; /* 96 */
call_stmt     : obj IDENT args call_end                      ; /* 97 */
call_stmt     : obj IDENT args RESERVED                      ; /* 98 */
call_stmt     : IDENT                                        ; /* 99 */
call_stmt     : IDENT '(' ')'                                ; /* 100 */
call_stmt     : IDENT arglist                                ; /* 101 */
call_stmt     : obj IDENT                                    ; /* 102 */
call_stmt     : obj IDENT '(' ')'                            ; /* 103 */
call_stmt     : obj IDENT arglist                            ; /* 104 */
call_stmt     : CALL obj IDENT                               ; /* 105 */
call_stmt     : CALL obj IDENT '(' ')'                       ; /* 106 */
call_stmt     : CALL obj IDENT args                          ; /* 107 */
call_stmt     : CALL IDENT                                   ; /* 108 */
call_stmt     : CALL IDENT '(' ')'                           ; /* 109 */
call_stmt     : CALL IDENT args                              ; /* 110 */
obj           : qual                                         ; /* 111 */
obj           : obj qual                                     ; /* 112 */
qual          : IDENT '.'                                    ; /* 113 */
qual          : WITHDOT                                      ; /* 114 */
qual          : IDENT '(' ')' '.'                            ; /* 115 */
qual          : IDENT args '.'                               ; /* 116 */
assign_stmt   : obj IDENT '=' expr                           ; /* 117 */
assign_stmt   : obj IDENT args '=' expr                      ; /* 118 */
assign_stmt   : IDENT '=' expr                               ; /* 119 */
assign_stmt   : EQ expr                                      ; /* 120 */
assign_stmt   : IDENT args '=' expr                          ; /* 121 */
assign_stmt   : SET obj IDENT '=' expr                       ; /* 122 */
assign_stmt   : SET obj IDENT args '=' expr                  ; /* 123 */
assign_stmt   : SET IDENT args '=' expr                      ; /* 124 */
assign_stmt   : SET IDENT '=' expr                           ; /* 125 */
with_target   : obj IDENT                                    ; /* 126 */
new_expr      : NEW IDENT                                    ; /* 127 */
new_expr      : NEW IDENT args                               ; /* 128 */
with_target   : expr                                         ; /* 129 */
with_stmt     : with_head eol lines with_end                 ; /* 130 */
with_head     : WITH with_target                             ; /* 131 */
with_end      : END WITH                                     ; /* 132 */
redim_stmt    : REDIM redim_list                             ; /* 133 */
redim_stmt    : REDIM preserve_kw preserve_list              ; /* 134 */
decl_stmt     : dim_kw dim_list                              ; /* 135 */
decl_stmt     : scope CONST const_list                       ; /* 136 */
dim_list      : IDENT                                        ; /* 137 */
dim_list      : IDENT '(' ')'                                ; /* 138 */
dim_list      : IDENT '(' arglist ')'                        ; /* 139 */
dim_list      : dim_list ',' IDENT                           ; /* 140 */
dim_list      : dim_list ',' IDENT '(' ')'                   ; /* 141 */
dim_list      : dim_list ',' IDENT '(' arglist ')'           ; /* 142 */
redim_list    : IDENT '(' arglist ')'                        ; /* 143 */
redim_list    : redim_list ',' IDENT '(' arglist ')'         ; /* 144 */
preserve_list : IDENT '(' arglist ')'                        ; /* 145 */
preserve_list : preserve_list ',' IDENT '(' arglist ')'      ; /* 146 */
decl_stmt     : CONST const_list                             ; /* 147 */
preserve_kw   : PRESERVE                                     ; /* 148 */
dim_kw        : DIM                                          ; /* 149 */
dim_kw        : scope                                        ; /* 150 */
scope         : PUBLIC                                       ; /* 151 */
scope         : PUBLIC DEFAULT                               ; /* 152 */
scope         : PRIVATE                                      ; /* 153 */
const_list    : IDENT '=' expr                               ; /* 154 */
const_list    : const_list ',' IDENT '=' expr                ; /* 155 */
decl_stmt     : redim_stmt                                   ; /* 156 */
for_start     : for_head                                     ; /* 157 */
for_start     : foreach_head                                 ; /* 158 */
reserved      : RESERVED FUNCTION                            ; /* 159: no construct, keeps the numbering */
stmt          : EXIT FOR                                     ; /* 160 */
for_head      : for_spec expr                                ; /* 161 */
for_head      : for_spec expr STEP expr                      ; /* 162 */
reserved      : RESERVED GE                                  ; /* 163: no construct, keeps the numbering */
for_spec      : FOR for_var '=' expr TO                      ; /* 164 */
for_var       : IDENT                                        ; /* 165 */
for_stmt      : for_start eol lines NEXT                     ; /* 166 */
foreach_head  : FOR EACH IDENT IN expr                       ; /* 167 */
if_stmt       : sl_if                                        ; /* 168 */
sl_if         : if_head sl_stmts                             ; /* 169 */
sl_if         : if_head sl_stmts else_head sl_stmts          ; /* 170 */
sl_stmts      : stmt                                         ; /* 171 */
sl_stmts      : sl_stmts ':' stmt                            ; /* 172 */
if_stmt       : if_head eol lines elseif_list else_opt if_end ; /* 173 */
reserved      : RESERVED GOTO                                ; /* 174: no construct, keeps the numbering */
if_head       : IF expr THEN                                 ; /* 175 */
elseif_list   : %empty                                       ; /* 176 */
elseif_list   : elseif_list elseif_head eol lines            ; /* 177 */
else_opt      : %empty                                       ; /* 178 */
else_opt      : else_head eol lines                          ; /* 179 */
reserved      : RESERVED MARKER                              ; /* 180: no construct, keeps the numbering */
elseif_head   : ELSEIF expr THEN                             ; /* 181 */
else_head     : ELSE                                         ; /* 182 */
if_end        : END IF                                       ; /* 183 */
do_stmt       : do_head eol lines do_end                     ; /* 184 */
while_stmt    : while_head eol lines while_end               ; /* 185 */
reserved      : RESERVED IF                                  ; /* 186: no construct, keeps the numbering */
reserved      : RESERVED IMP                                 ; /* 187: no construct, keeps the numbering */
reserved      : RESERVED IN                                  ; /* 188: no construct, keeps the numbering */
stmt          : EXIT DO                                      ; /* 189 */
reserved      : RESERVED IS                                  ; /* 190: no construct, keeps the numbering */
reserved      : RESERVED LE                                  ; /* 191: no construct, keeps the numbering */
reserved      : RESERVED LOOP                                ; /* 192: no construct, keeps the numbering */
reserved      : RESERVED MOD                                 ; /* 193: no construct, keeps the numbering */
do_end        : LOOP                                         ; /* 194 */
do_end        : LOOP WHILE expr                              ; /* 195 */
do_end        : LOOP UNTIL expr                              ; /* 196 */
do_head       : DO WHILE expr                                ; /* 197 */
do_head       : DO WHILE expr RESERVED                       ; /* 198 */
do_head       : DO UNTIL expr                                ; /* 199 */
do_head       : DO UNTIL expr RESERVED                       ; /* 200 */
do_head       : DO                                           ; /* 201 */
do_head       : DO RESERVED                                  ; /* 202 */
reserved      : RESERVED NE                                  ; /* 203: no construct, keeps the numbering */
while_end     : WEND                                         ; /* 204 */
while_head    : WHILE expr                                   ; /* 205 */
while_head    : WHILE expr RESERVED                          ; /* 206 */
reserved      : RESERVED NEXT                                ; /* 207: no construct, keeps the numbering */
reserved      : RESERVED NOT                                 ; /* 208: no construct, keeps the numbering */
reserved      : RESERVED ON                                  ; /* 209: no construct, keeps the numbering */
stmt          : EXIT FUNCTION                                ; /* 210 */
func_end      : END FUNCTION                                 ; /* 211 */
func_decl     : func_head func_params eol lines func_end     ; /* 212 */
reserved      : RESERVED OPTION                              ; /* 213: no construct, keeps the numbering */
func_params   : %empty                                       ; /* 214 */
func_params   : '(' ')'                                      ; /* 215 */
func_params   : '(' arglist ')'                              ; /* 216 */
func_head     : FUNCTION IDENT                               ; /* 217 */
func_head     : scope FUNCTION IDENT                         ; /* 218 */
reserved      : RESERVED OR                                  ; /* 219: no construct, keeps the numbering */
reserved      : RESERVED PRESERVE                            ; /* 220: no construct, keeps the numbering */
reserved      : RESERVED PRIVATE                             ; /* 221: no construct, keeps the numbering */
stmt          : EXIT SUB                                     ; /* 222 */
sub_end       : END SUB                                      ; /* 223 */
sub_decl      : sub_head sub_params eol lines sub_end        ; /* 224 */
reserved      : RESERVED PUBLIC                              ; /* 225: no construct, keeps the numbering */
sub_params    : %empty                                       ; /* 226 */
sub_params    : '(' ')'                                      ; /* 227 */
sub_params    : '(' arglist ')'                              ; /* 228 */
sub_head      : SUB IDENT                                    ; /* 229 */
sub_head      : scope SUB IDENT                              ; /* 230 */
stmt          : ERASE IDENT                                  ; /* 231 */
select_stmt   : select_head eol case_list select_end         ; /* 232 */
case_list     : %empty                                       ; /* 233 */
case_list     : case_list case_head eol lines                ; /* 234 */
case_list     : case_list case_else eol lines                ; /* 235 */
case_list     : case_list eol                                ; /* 236 */
reserved      : RESERVED RANDOMIZE                           ; /* 237: no construct, keeps the numbering */
select_head   : SELECT CASE expr                             ; /* 238 */
reserved      : RESERVED REDIM                               ; /* 239: no construct, keeps the numbering */
case_else     : CASE ELSE                                    ; /* 240 */
case_head     : CASE arglist                                 ; /* 241 */
case_head     : CASE arglist RESERVED                        ; /* 242 */
select_end    : END SELECT                                   ; /* 243 */
stmt          : ON IDENT RESUME NEXT                         ; /* 244 */
stmt          : ON IDENT GOTO NUMBER                         ; /* 245 */
reserved      : RESERVED REM                                 ; /* 246: no construct, keeps the numbering */
reserved      : RESERVED RESUME                              ; /* 247: no construct, keeps the numbering */
class_head    : CLASS IDENT eol                              ; /* 248 */
class_head    : CLASS IDENT RESERVED                         ; /* 249 */
class_end     : END CLASS                                    ; /* 250 */
class_decl    : class_head lines class_end                   ; /* 251 */
prop_params   : expr                                         ; /* 252 */
prop_params   : prop_params ',' expr                         ; /* 253 */
reserved      : RESERVED STEP                                ; /* 254: no construct, keeps the numbering */
stmt          : EXIT PROPERTY                                ; /* 255 */
prop_kw       : PROPERTY                                     ; /* 256 */
prop_kw       : scope PROPERTY                               ; /* 257 */
prop_end      : END PROPERTY                                 ; /* 258 */
get_params    : %empty                                       ; /* 259 */
get_params    : '(' ')'                                      ; /* 260 */
get_params    : '(' prop_params ')'                          ; /* 261 */
get_head      : prop_kw GET IDENT                            ; /* 262 */
prop_decl     : get_head get_params eol lines prop_end       ; /* 263 */
let_head      : prop_kw LET IDENT                            ; /* 264 */
let_params    : '(' prop_params ')'                          ; /* 265 */
prop_decl     : let_head let_params eol lines prop_end       ; /* 266 */
set_head      : prop_kw SET IDENT                            ; /* 267 */
set_params    : '(' prop_params ')'                          ; /* 268 */
prop_decl     : set_head set_params eol lines prop_end       ; /* 269 */
stmt          : RANDOMIZE                                    ; /* 270 */
stmt          : RANDOMIZE '(' ')'                            ; /* 271 */
stmt          : RANDOMIZE expr                               ; /* 272 */
%%
