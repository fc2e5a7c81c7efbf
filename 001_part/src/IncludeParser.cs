/*
 * Splits ASP page source, held as an array of lines, into a flat list of SourceBlock records:
 * literal text, <% %> commands, server-side script bodies, include references, OBJECT tags and
 * type-library directives. ParseAll walks the lines. For each line, Parse asks DetectBlockType
 * which opener comes first, handles that construct, and may advance lineIndex over extra lines
 * that the construct spans, then recurses on whatever is left of the line. The read cursor lives
 * in shared fields (lines, currentLine, lineIndex, position, lineCount), so a constructor must
 * fill lines and Blocks before ParseAll runs. Include directives resolve through ResolveInclude
 * and DocumentRegistry, or are parsed by a nested IncludeParser whose blocks are appended in
 * place. Directive options, object registrations and errors are passed to the PageProcessor host.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;

/// <summary>
/// ASP 코드 해독 클래스.
/// </summary>
public class IncludeParser {

    /// <summary>
    /// The four opening tokens are matched against lower-cased text in DetectBlockType and Parse,
    /// so they must stay lower case.
    /// </summary>
    private const String SCRIPT_PARSE_TOK_COMMENT_BEGIN = "<!--";

    private const String SCRIPT_PARSE_TOK_COMMENT_END = "-->";

    /// <summary>
    /// The trailing space is part of the token, so a bare "&lt;object&gt;" with no attributes is
    /// never detected as an OBJECT tag and stays plain text.
    /// </summary>
    private const String SCRIPT_PARSE_TOK_OLEOBJECT_BEGIN = "<object ";

    private const String SCRIPT_PARSE_TOK_OLEOBJECT_END = "</object>";

    /// <summary>
    /// As with the OBJECT token, the trailing space means a bare "&lt;script&gt;" is not recognised
    /// and passes through as text.
    /// </summary>
    private const String SCRIPT_PARSE_TOK_SCRIPT_OBJECT_BEGIN = "<script ";

    private const String SCRIPT_PARSE_TOK_SCRIPT_OBJECT_END = "</script>";

    /// <summary>
    /// Searched for inside a lower-cased copy of a complete HTML comment to tell include directives
    /// from other comments.
    /// </summary>
    private const String SCRIPT_PARSE_TOK_COMMENT_INCLUDE = "#include";

    /// <summary>
    /// "&lt;%" and "%&gt;" are searched case-sensitively; they hold no letters, so case does not
    /// matter.
    /// </summary>
    private const String SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN = "<%";

    private const String SCRIPT_PARSE_TOK_SCRIPT_OPE_END = "%>";

    /// <summary>
    /// Return codes of DetectBlockType; Parse branches on them, and 0 (returned past the last line)
    /// matches no branch.
    /// </summary>
    private const int ANALYZE_ASP_CMD_TYPE = 10;

    private const int ANALYZE_SCRIPT_TYPE = 11;

    private const int ANALYZE_HTML_OLEOJBECT_TYPE = 12;

    private const int ANALYZE_HTML_COMMENT_TYPE = 14;

    private const int ANALYZE_PLAIN_TEXT_TYPE = 15;

    /// <summary>
    /// Values stored in SourceBlock.Kind; they describe the finished block, unlike the ANALYZE_*
    /// codes, which describe what was detected.
    /// </summary>
    private const int BLOCK_TYPE_INCLUDE = 0;

    private const int BLOCK_TYPE_ASP_CMD = 1;

    private const int BLOCK_TYPE_TEXT = 3;

    /// <summary>
    /// Kind for the body of a runat=server script whose language is vbscript.
    /// </summary>
    private const int BLOCK_TYPE_VBS_FUNC = 110;

    /// <summary>
    /// Kind for a runat=server script body in any other language; an error is reported, but the
    /// block is still produced.
    /// </summary>
    private const int BLOCK_TYPE_OTHER_SCRIPT = 111;

    // 해석 중인 파일명
    public String FileName;

    /// <summary>
    /// 인클루드된 파일인 경우 실행 디렉토리
    /// </summary>
    private String directory;

    // 문법 분석된 content 객체들을 가지고 있는 객체
    public ArrayList Blocks;
    
    /// <summary>
    /// Nulls the source lines, host and results, but leaves lineIndex, lineCount, position and
    /// isFirstBlock as they were; a constructor is needed to set up a new parse.
    /// </summary>
    public void Reset() {
        lines = null;
        currentLine = null;
        host = null;
        FileName = null;
        directory = null;
        Blocks = null;
    }

    /// <summary>
    /// 인클루드된 파일에 대한 SourceFile 객체를 생성한다.
    /// </summary>
    /// <param name="host">인클루드하는 페이지</param>
    /// <param name="directory">실행되고 있는 디렉토리</param>
    /// <param name="fileName">파일명</param>
    /// <param name="isVirtual">virtual 경로 여부</param>
    /// <returns></returns>
    public SourceFile ResolveInclude(PageProcessor host, String directory, String fileName, bool isVirtual)
    {
        // Builds the candidate path. Virtual names go through TypeLibraryLoader.ResolvePath; file
        // names are joined to directory.
        String absFile = fileName;
        
        if (isVirtual) {
            absFile = TypeLibraryLoader.ResolvePath(fileName, directory);
        } else {
            // A separator is added only when directory lacks one, e.g. "C:\site" + "inc.asp" gives
            // "C:\site\inc.asp", and "C:\site\" gives the same. An empty directory would throw
            // IndexOutOfRangeException here.
            if (directory[directory.Length - 1] == Path.DirectorySeparatorChar) {
                absFile = directory + fileName;
            } else {
                absFile = directory + Path.DirectorySeparatorChar + fileName;
            }
        }

        // GetFullPath collapses segments such as ".." so that the same file reached by different
        // relative names maps to one registry key.
        String fullPath = Path.GetFullPath(absFile);
        SourceFile includedFileContents = null;
        // If the computed path does not exist, the original name is tried under
        // BuildContext.OutputPath as a shared location.
        if (!File.Exists(fullPath))
        {
            String fileInSharedDir = System.IO.Path.Combine(BuildContext.OutputPath, fileName);
            if (File.Exists(fileInSharedDir)) {
                fullPath = Path.GetFullPath(fileInSharedDir);
            } else
            {
                // Errors go to this parser's own host field, not the host argument. lineIndex is
                // zero-based, so 1 is added for a human line number. Processing continues with the
                // unresolved fullPath.
                this.host.ReportError(ResourceLookup.GetFormattedString("ErrNotFound_IncludedFile", new object[] { fileName }), FileName, lineIndex + 1);   //E00039=Can't find the included file '{0}'
            }
        }

        // DocumentRegistry is keyed by full path, so a file included from several pages is
        // represented by one SourceFile that records each including host as a reference.
        if (DocumentRegistry.Contains(fullPath)) {
            includedFileContents = DocumentRegistry.Find(fullPath);
            includedFileContents.AddReference(host);
        } else
        {
            // A file not seen before gets a new SourceFile owned by the host argument.
            includedFileContents = new SourceFile(fullPath, host, isVirtual);
            if (isVirtual) {
                // For a virtual include under OutputPath, the stored Path becomes the remainder
                // after OutputPath, e.g. OutputPath "C:\out" and fullPath "C:\out\inc\a.asp" give
                // "\inc\a.asp", with its leading separator kept.
                if (fullPath.StartsWith (BuildContext.OutputPath)) {
                    fileName = fullPath.Substring(BuildContext.OutputPath.Length);
                }
            }
            // Otherwise Path is the name exactly as it was written in the directive.
            includedFileContents.Path = fileName;
            // Registering here lets the next include of the same full path take the Find branch
            // above.
            DocumentRegistry.Register(includedFileContents);
        }
        
        return includedFileContents;
    }
    
    /// <summary>
    ///  HTML과 ASP Script의 전체 코드
    /// </summary>
    private String[] lines = null;
    
    /// <summary>
    ///  HTML과 ASP Script의 전체 코드중 현재 해독하고 있는 코드
    /// </summary>
    private String currentLine = null;

    /// <summary>
    /// 문장 블럭의 라인의 개수.
    /// </summary>
    private int lineCount = 0;

    // 현재 라인에서 해석하고 있는 위치
    private int position = 0;

    // 현재 라인 위치
    private int lineIndex = 0;

    // 문법 분석 결과를 처리하는 객체
    private PageProcessor host = null;

    // 첫 번째 ASP 명령인지 여부 (@ 지시어 처리용)
    private bool isFirstBlock = true;
    
    /// <summary>
    /// Constructor for a nested parse of an included file. It resolves the path like
    /// ResolveInclude, reads the whole file into lines, and leaves the parser ready for ParseAll.
    /// </summary>
    private IncludeParser(PageProcessor host, String sourcePath, String fileName, bool isVirtual)
    {
        this.host = host;
        String absFile = fileName;
        
        // Same resolution rule as ResolveInclude, but the existence check below uses the
        // unnormalised path.
        if (isVirtual) {
            absFile = TypeLibraryLoader.ResolvePath(fileName, sourcePath);
        } else {
            if (sourcePath[sourcePath.Length - 1] == Path.DirectorySeparatorChar) 
            {
                absFile = sourcePath + fileName;
            } else
            {
                absFile = sourcePath + Path.DirectorySeparatorChar + fileName;
            }
        }

        // Falls back to the copy under BuildContext.OutputPath only when that copy exists;
        // otherwise absFile is kept and the FileInfo check below reports the error.
        if (!File.Exists(absFile)) {
            String fileInSharedDir = System.IO.Path.Combine(BuildContext.OutputPath, fileName);
            if (File.Exists(fileInSharedDir)) {
                absFile = Path.GetFullPath(fileInSharedDir);
            }
        }

        // FileName keeps the name as written in the directive, not the resolved path; it is copied
        // onto the blocks this parser creates.
        FileName = fileName;

        FileInfo fileInfo = new FileInfo(absFile);
        // Taking directory from the resolved file means includes nested inside this file resolve
        // relative to this file's own folder.
        directory = fileInfo.DirectoryName;
        // On a missing file the constructor returns with lines and Blocks null and lineCount 0, so
        // a later ParseAll loop does nothing and the caller's null check on Blocks skips the
        // splice.
        if (!fileInfo.Exists)
        {
            this.host.ReportError(ResourceLookup.GetFormattedString("ErrNotFound_IncludedFile", new object[] { FileName }));   //E00039=Can't find the included file '{0}'
            return;
        }
        // Read with the platform default encoding, line by line.
        StreamReader textReader = new StreamReader(fileInfo.OpenRead(), Encoding.Default);
        ArrayList localVector = new ArrayList();
        String lineStr = null;
        do
        {
            lineStr = textReader.ReadLine();
            if (lineStr != null)
            {
                // ReadLine strips terminators, so '\n' is added back. Multi-line constructs are
                // built by concatenating whole lines and so keep their line breaks.
                localVector.Add(lineStr + '\n');
            }
        }
        while (lineStr != null);
        textReader.Close();
        // Adds this file's line count to the host's running total.
        host.LineCount += localVector.Count;
        // 현재 라인 위치
        position = 0;
        lineIndex = 0;
        // 문장 블럭의 라인 개수
        lineCount = localVector.Count;
        // 문장 블럭
        lines = new String[localVector.Count];
        for (int j = 0; j < localVector.Count; j++)
        {
            lines[j] = (String)localVector[j];
        }
        // A fresh block list and isFirstBlock reset mean the first <% %> of the included file is
        // also checked for @ directives.
        Blocks = new ArrayList();
        isFirstBlock = true;
    }

    /// <summary>
    /// ASP Script를 분석한다.
    /// </summary>
    /// <param name="codeLines"></param>
    /// <param name="bplName"></param>
    /// <param name="context"></param>
    public IncludeParser(ArrayList codeLines, String bplName, PageProcessor context)
    {
        // Takes lines already split by the caller, unchanged; unlike the file constructor, no '\n'
        // is added to them.
        SetHost(context);
        // 현재 라인 위치
        position = 0;
        lineIndex = 0;
        // 문장 블럭의 라인 개수
        lineCount = codeLines.Count;
        // 문장 블럭
        lines = new String[codeLines.Count];
        for (int i = 0; i < codeLines.Count; i++)
        {
            lines[i] = (String)codeLines[i];
        }
        Blocks = new ArrayList();
        isFirstBlock = true;
        
        // 소스의 파일 디렉토리 경로 양식에 맞게 반환
        int idx = bplName.LastIndexOf(Path.DirectorySeparatorChar);
        // directory is the part of bplName before the last separator, or "./" if there is none;
        // FileName is the part after it. For example "pages" + separator + "a.asp" gives directory
        // "pages" and FileName "a.asp", while a bare "a.asp" gives "./" and "a.asp" because idx +
        // 1 is 0.
        if (idx != -1) {
            directory = bplName.Substring(0, idx);
        } else {
            directory = "./";
        }// end if
        
        // When idx is -1, Substring(0) returns the whole of bplName.
        FileName = bplName.Substring(idx + 1);
    }


    /// <summary>
    /// 문법 분석기 객체 초기화.
    /// </summary>
    /// <param name="compiler">문법 분석 결과를 처리하는 객체</param>
    public void SetHost(PageProcessor compiler)
    {
        host = compiler;
    }
    
	/// <summary>
	/// metadata tag에 선언된 TYPELIB를 import 한다.
	/// </summary>
	/// <param name="code">Metadata code</param>
	public void ProcessTypeLibDirective(String code) {
		// Expects the text of a full HTML comment. It removes four characters at the front
		// ("<!--") and three at the end ("-->"), using the trimmed length so a trailing '\n' added
		// by Parse does not shift the end.
		String reservedTemp = code.Trim();
		// metadata tag 자체 제거
		reservedTemp = code.Substring(4, reservedTemp.Length-3-4);
		// The remaining attribute text is trimmed before it is upper-cased for the lexer.
		reservedTemp = reservedTemp.Trim();

		SourceBlock compiler = null;
        // Upper-casing makes keys and values case-insensitive, so a FILE value such as a path also
        // arrives upper-case.
        CodeLexer lexer = new CodeLexer(reservedTemp.ToUpper() + "\n");

		// For each recognised key the next symbol (the "=") is skipped and the one after it is
		// taken as the value; unknown symbols are passed over one at a time.
		String var = lexer.ReadSymbol();
		String fileName = null;
        bool isUuid = false;

        String versionStr = null;
        String typeStr = null;
		
		while(var != null) {
            // A UUID value is stored in fileName as well and marked with isUuid, so the later load
            // call picks the GUID-plus-version overload.
            if (var.Equals("UUID"))
            {
                isUuid = true;
                lexer.ReadSymbol();
                fileName = lexer.ReadSymbol();
            } else if (var.Equals("VERSION"))
            {// VERSION 버전
                lexer.ReadSymbol();
                versionStr = lexer.ReadSymbol();
            } else if (var.Equals("FILE")) {
                lexer.ReadSymbol();
                fileName = lexer.ReadSymbol();
            } else if (var.Equals("TYPE")) {
                lexer.ReadSymbol();
                typeStr = lexer.ReadSymbol(); // header or typelib
            } else if (var.Equals("NAME")) {
                // NAME is accepted and its value consumed, but the value is not used.
                lexer.ReadSymbol();
                lexer.ReadSymbol();
            }
            
			var = lexer.ReadSymbol();
		}

        // Without a TYPE attribute the comment is not a directive and is kept whole as a text
        // block.
        if (typeStr == null) {
			compiler = new SourceBlock(BLOCK_TYPE_TEXT, code);
            compiler.FileName = FileName;
			Blocks.Add(compiler);
			return;
		}
		// Quote stripping removes the first and last characters, e.g. "\"TYPELIB\"" becomes
		// "TYPELIB".
		if (typeStr.StartsWith("\"")) {
			typeStr = typeStr.Substring(1, typeStr.Length - 2);
		}
		// TYPELIB가 아니면 텍스트로 컨텐트에 저장
		if (!typeStr.Equals("TYPELIB")) {
			// Any TYPE other than TYPELIB, such as a header type, is also passed through unchanged
			// as text.
			compiler = new SourceBlock(BLOCK_TYPE_TEXT, code);
            compiler.FileName = FileName;
			Blocks.Add(compiler);
			return;
		}

		// VERSION is optional; quotes are removed only when it is present.
		if (versionStr != null && versionStr.StartsWith("\"")) {
			versionStr = versionStr.Substring(1, versionStr.Length - 2);
		}

		// fileName must have been set by FILE or UUID to reach this point as a non-null value.
		if (fileName.StartsWith("\"")) {
			fileName = fileName.Substring(1, fileName.Length - 2).Trim();
		}
        // Braces around a GUID are removed, so "{...}" is passed to the loader as the bare GUID
        // text.
        if (fileName.StartsWith("{")) {
            fileName = fileName.Substring(1, fileName.Length - 2);
        }	
		
        /*
         * metadata 형식(리소스 URI 또는 리소스 경로)
         * 
         *              리소스 URI           |				리소서 경로
         * <!-- metadata type = "typelib"		metadata type = "typelib"
         *       uuid = "URIValue"				files = "FilePath"
         *       version = "versionValue" -->
         */
        
        System.Reflection.Assembly importAssembly = null;
        
        // Any exception from loading is reported as the same "not a valid Type Library" error as a
        // null result, and parsing continues.
        try {
            if (isUuid) {
                // For a UUID, the library is looked up by GUID and version; versionStr may be null
                // if VERSION was omitted.
                importAssembly = TypeLibLoader.LoadTypeLibrary(fileName, versionStr);
            } else {
                importAssembly = TypeLibLoader.LoadTypeLibrary(fileName);
            }
            
            // A loaded assembly is handed to the host so the page can refer to its types.
            if (importAssembly != null)
            {
                host.RegisterAssembly(importAssembly);
            } else {
                // ERR: can't load type Library
                host.ReportError(ResourceLookup.GetFormattedString("ErrFail_LoadTypeLib", new object[] { fileName }));   //E00045=This file '{0}' is not a valid Type Library.
            }

        }catch(Exception) {
			// ERR: can't load type Library
            host.ReportError(ResourceLookup.GetFormattedString("ErrFail_LoadTypeLib", new object[] { fileName }));   //E00045=This file '{0}' is not a valid Type Library.
        }
    }
    
    /// <summary>
    /// @ 키워드 구문 처리.
    /// </summary>
    /// <param name="statement">
    /// Preprocessor Declarations
    /// @ codepage, @ language, @ transaction 등
    /// </param>
    private bool ProcessDirective(String statement)
    {
        // Returns true only when the statement was read as an @ directive with at least one known
        // option, in which case Parse does not add the block. Every failure path returns false,
        // and the block is then kept as an ordinary ASP command.
        try
        {
            // Lower-casing makes keywords and values case-insensitive; values such as language
            // names are therefore stored lower case.
            statement = statement.ToLower();
            int indexOfAt = statement.IndexOf("@");
            int pos = -1;
            if (indexOfAt == -1)
            {
                return false;
            }
            // The five keywords are tried in a fixed order and the first one found is used for the
            // position check below.
            pos = statement.IndexOf("codepage");
            if (pos == -1)
            {
                pos = statement.IndexOf("enablesessionstate");
            }
            if (pos == -1)
            {
                pos = statement.IndexOf("language");
            }
            if (pos == -1)
            {
                pos = statement.IndexOf("lcid");
            }
            if (pos == -1)
            {
                pos = statement.IndexOf("transaction");
            }
            if (pos == -1)
            {
                return false;
            }
            // The keyword must come after the '@', e.g. "@ language=vbscript" passes, while
            // "language @" is rejected.
            if (pos < indexOfAt)
            {
                return false;
            }

            // A '\n' is appended so the lexer always meets a line end after the last symbol.
            CodeLexer vbLang = new CodeLexer(statement + '\n');

            String var = "";
            String val = null;
            bool isDefinedEncoding = false;
            // ht collects option name to value pairs; its keys are lower case.
            Hashtable ht = new Hashtable();
            String varWithOption = null;

            // var starts as an empty string so the loop is entered; symbols are skipped one by one
            // until the '@' is reached.
            while (var != null)
            {
                if (var.Equals("@"))
                {
                    // The host receives the table before any entry is added; later Add calls go
                    // into the same Hashtable object.
                    this.host.SetOptions(ht);

                    var = vbLang.ReadSymbol().Trim();
                    while (var != null)
                    {
                        // Each known option must be followed by '='; anything else stops with a
                        // warning and false.
                        if (var.Equals("codepage") || var.Equals("lcid") || var.Equals("enablesessionstate") || var.Equals("transaction") || var.Equals("language"))
                        {
                            isDefinedEncoding = true;
                            varWithOption = vbLang.ReadSymbol();
                            // A missing '=' after a known option ends the whole directive as
                            // unrecognised.
                            if (varWithOption == null || !varWithOption.Trim().Equals("="))
                            {
                                this.host.ReportWarning("The specified 'xxx' option is unknown or invalid. ", this.FileName, (this.lineIndex + 1));
                                return false;
                            }

                            // codepage and lcid may be written quoted or as a bare number. The
                            // next non-blank character is peeked with ReadChar and then Unread to
                            // choose the reader.
                            if (var.Equals("codepage") || var.Equals("lcid"))
                            {
                                vbLang.SkipBlanks();
                                char nextChar = vbLang.ReadChar();
                                vbLang.Unread();
                                if (nextChar == '"')
                                {
                                    val = vbLang.ReadSymbol();
                                }
                                else
                                {
                                    val = vbLang.ReadNumericLiteral();
                                }
                            }
                            else
                            {
                                val = vbLang.ReadSymbol();
                            }
                            if (val != null)
                            {
                                val = val.Trim();
                            }
                            // An option with no value, e.g. "@ language=", gives a warning and
                            // false.
                            if (val == null || val.Length == 0)
                            {
                                this.host.ReportWarning("No value was specified for the '" + var + "' attribute.", this.FileName, (this.lineIndex + 1));
                                return false;
                            }
                            if (val.StartsWith("\""))
                            {
                                val = val.Substring(1, val.Length - 2);
                            }
                            // Only the transaction value is rewritten to the spelled form; other
                            // values stay as lower-cased.
                            if (var.ToLower().Equals("transaction"))
                            {
                                val = NormalizeTransactionOption(val);
                            }

                            // Hashtable.Add throws on a repeated key, e.g. "@ language=a
                            // language=b". The catch below then returns false, so the block is
                            // kept as code.
                            ht.Add(var.ToLower(), val);
                        }
                        else
                        {
                            // A token that is not a known option ends the scan. If options were
                            // already read and the token is blank, the directive counts as
                            // recognised.
                            if (isDefinedEncoding)
                            {
                                if (var == null || var.Trim().Length == 0)
                                {
                                    return true;
                                }
                            }

                            // A warning is given only when unread text is left after the unknown
                            // token.
                            if (!vbLang.IsAtEnd())
                            {
                                this.host.ReportWarning("The specified 'xxx' option is unknown or invalid.", this.FileName, (this.lineIndex + 1));
                            }

                            return false;
                        }
                        // After one option, any run of further '@' symbols is skipped so several
                        // directives can share one block.
                        var = vbLang.ReadSymbol();
                        // @ 지시어가 한 라인에 중복될 수도 있다.
                        while (var != null && var.Equals("@"))
                        {
                            var = vbLang.ReadSymbol();
                        }
                    }
                }
                var = vbLang.ReadSymbol();
            }
            // Reached when the lexer runs out; the result is true only if at least one option was
            // recorded.
            return isDefinedEncoding;

        } catch {
            
        }// end try
        // Also reached after any exception inside the try block.
        return false;
    }

    /// <summary>
    /// Transaction option 값(requires_new, not_supported)을 문서에 있는 표기로 고쳐준다.
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    private static String NormalizeTransactionOption(String val)
    {
        // Compares in lower case, e.g. "REQUIRES_NEW" and "requires_new" both become
        // "RequiresNew"; other values, such as "required", are returned unchanged.
        String compVal = val.ToLower();
        if (compVal.Equals("requires_new"))
        {
            return "RequiresNew";
        }
        else if (compVal.Equals("not_supported"))
        {
            return "NotSupported";
        }
        return val;
    }
    
    /// <summary>
    /// 주어진 문장 블럭을 SourceBlock 객체에 저장할 형태로 변환한다.
    /// </summary>
    public void ParseAll()
    {
        // Each iteration starts parsing at column 0 of lineIndex. Parse may move lineIndex forward
        // over lines it consumed and leaves it on the last one used, so the increment here moves
        // to the first unread line.
        try {
            while (lineIndex < lineCount) {
                // currentLine is the only line text Parse reads; Parse may replace it while it
                // consumes further lines.
                currentLine = lines[lineIndex];
                position = 0;
                Parse(position);
                lineIndex++;
            }
        } catch (Exception e) {
            // Any exception that escapes Parse ends the whole parse with a single error; blocks
            // added before it stay in Blocks.
            host.ReportError(e.Message);
        }
    }

    /// <summary>
    /// 현재 라인의 주어진 위치부터 문장 블럭을 해석하여 SourceBlock 객체로 등록한다.
    /// </summary>
    private void Parse(int A)
    {
        // statePointer marks where unprocessed text starts. The argument A can be later than
        // position when a "<!--" or "<object " opener is being skipped, so the search starts after
        // it while the skipped opener is still emitted as leading text.
        int statePointer = position; // 처리된 문자의 마지막 위치
        int startScriptTagIdx = 0;
        int startOleScriptTagIdx = 0;
        SourceBlock fc = null;
        string parsedCodes = null;

        // Every branch below re-searches from position for the token that DetectBlockType found
        // from A.
        int aspCmdType = DetectBlockType(A);
        if (aspCmdType == ANALYZE_ASP_CMD_TYPE) {
            // ASP 명령 수행
            
            // ASP Script 앞 부분
            position = currentLine.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN, position);
            // Text before "<%" becomes a non-literal text block only when it is not just
            // whitespace.
            if (statePointer < position) {
                parsedCodes = currentLine.Substring(statePointer, position - statePointer);
                // Empty String은 추가하지 않는다.
                if (parsedCodes.Trim().Length != 0)
                {
                    fc = new SourceBlock(BLOCK_TYPE_TEXT, parsedCodes);
                    fc.IsLiteral = false;
                    fc.LineNumber = lineIndex;
                    fc.FileName = FileName;
                    Blocks.Add(fc);
                }// end if
            }// end if

            // ASP Script
            fc = new SourceBlock();
            // LineNumber is the zero-based index of the line holding "<%", even when the command
            // spans several lines.
            fc.Kind = BLOCK_TYPE_ASP_CMD;
            fc.FileName = FileName;
            fc.LineNumber = lineIndex;

            // End Script
            startScriptTagIdx = currentLine.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OPE_END, position);
            
            // On a single line the content lies between the markers. For "a<%=x%>b", position is 1
            // and "%>" is at 5, so Substring(3, 2) gives "=x".
            if (startScriptTagIdx != -1) {
                fc.Content = FileConverter.ReplaceAspExtensions(
                    currentLine.Substring(position + SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN.Length,
                                startScriptTagIdx - position - SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN.Length)
                );
            } else {// Script Block이 여러 라인에 걸쳐 있는 경우 처리
                // The command continues onto later lines. Everything after "<%" is collected, and
                // then whole lines are added until one contains "%>".
                String asbCmdBuf = "";
                // '<%' 이후 코드를 잘라낸다.
                asbCmdBuf = currentLine.Substring(position + SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN.Length);
                lineIndex++; //  Read the next line to check whether ASP Code '%>' exists
                currentLine = lines[lineIndex];
                // '%>' 찾기
                startScriptTagIdx = currentLine.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OPE_END);
                position = 0;
                // '%>'를 찾을 때까지 루프를 돈다.
                while (startScriptTagIdx == -1)
                {
                    // Whole lines, each still ending in '\n' when read from a file, are appended,
                    // so the command keeps its line breaks.
                    asbCmdBuf += currentLine;
                    lineIndex++;
                    if (lineIndex >= lineCount) {
                        startScriptTagIdx = -1;
                        break;
                    }

                    currentLine = lines[lineIndex];
                    startScriptTagIdx = currentLine.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OPE_END);
                    position = 0;
                }

                // If the file ended with no "%>", nothing more is appended and the buffer holds
                // everything after "<%".
                if (startScriptTagIdx != -1) {
                    asbCmdBuf += currentLine.Substring(0, startScriptTagIdx);
                }

                // ReplaceAspExtensions is applied here because the parameterless SourceBlock
                // constructor used above does not apply it.
                fc.Content = FileConverter.ReplaceAspExtensions(asbCmdBuf);
            }
            
            // Only the first ASP command in this parser is tried as a directive. If
            // ProcessDirective recognises it, it is kept out of Blocks; either way the check is
            // not repeated.
            if (isFirstBlock) {
                if (!ProcessDirective(fc.Content))
                {
                    Blocks.Add(fc); // @가 없는 경우 업무로직 등록
                }// end if
                isFirstBlock = false;
            } else {
                Blocks.Add(fc);
            }// end if

            // ASP 명령이 끝난 다음 위치 (+2는 "%>".Length만큼)
            position = startScriptTagIdx + SCRIPT_PARSE_TOK_SCRIPT_OPE_END.Length;

            // When "%>" closes the line exactly, nothing is left. Usually a '\n' remains, and the
            // recursive call turns it into a plain text block.
            if (position >= currentLine.Length) {
                return;
            }

            // 남은 문장블럭 수행
            Parse(position);

        } else if (aspCmdType == ANALYZE_HTML_COMMENT_TYPE){ // HTML 주석 태그 분석

            // Unlike the ASP branch, the text before "<!--" is kept even when it is only
            // whitespace.
            position = currentLine.IndexOf(SCRIPT_PARSE_TOK_COMMENT_BEGIN, position);
            if (statePointer < position) {
                parsedCodes = currentLine.Substring(statePointer, position - statePointer);
                fc = new SourceBlock(BLOCK_TYPE_TEXT, parsedCodes);
                fc.LineNumber = lineIndex;
                fc.FileName = FileName;
                Blocks.Add(fc);
            }// end if

            // 해석 대상 라인이 바뀔때마다 라인 번호를 설정해야 정확한 분석 에러라인을 보여줄 수 있다.
            int tmpLineIdx = lineIndex;
            // The start line and column of "<!--" are saved so that a comment found to hold script
            // can be re-parsed from its opener.
            int ptrToTmpParseFirstLine = position;
            
            // The search starts at "<!--", so "-->" cannot be found at index 0 on the opening
            // line.
            startScriptTagIdx = currentLine.IndexOf(SCRIPT_PARSE_TOK_COMMENT_END, position);
            // On one line, the text runs from "<!--" through "-->" inclusive.
            if (startScriptTagIdx > 0) {
                parsedCodes = currentLine.Substring(position, startScriptTagIdx + SCRIPT_PARSE_TOK_COMMENT_END.Length - position);
            } else{
                // A multi-line comment is gathered like a multi-line ASP command, ending with the
                // closing line's text up to and including "-->".
                String tmpStr1 = "";
                tmpStr1 = currentLine.Substring(position);
                lineIndex++; // -->를 체크하기 위해 다음 라인을 읽는다.
                currentLine = lines[lineIndex];
                startScriptTagIdx = currentLine.IndexOf(SCRIPT_PARSE_TOK_COMMENT_END);
                position = 0;
                
                // "-->"를 찾을때까지
                while (startScriptTagIdx == -1)
                {
                    tmpStr1 += currentLine;
                    lineIndex++;
                    if (lineIndex >= lineCount) {
                        startScriptTagIdx = -1;
                        break;
                    }

                    currentLine = lines[lineIndex];
                    startScriptTagIdx = currentLine.IndexOf(SCRIPT_PARSE_TOK_COMMENT_END);
                    position = 0;
                }

                if (startScriptTagIdx != -1){
                    tmpStr1 += currentLine.Substring(0, startScriptTagIdx + SCRIPT_PARSE_TOK_COMMENT_END.Length);
                }

                parsedCodes = tmpStr1;
            }

            // A '\n' is added only when nothing at all follows "-->" on the line, e.g. for lines
            // from the list constructor, which carry no terminator.
            if (startScriptTagIdx + SCRIPT_PARSE_TOK_COMMENT_END.Length >= currentLine.Length) {
                parsedCodes += '\n';
            }

            // Searched case-insensitively, so "#INCLUDE" is also treated as an include.
            statePointer = parsedCodes.ToLower().IndexOf(SCRIPT_PARSE_TOK_COMMENT_INCLUDE);
            
            // Comment에 포함된 코드가 'include'가 아닌 'script', 'ASP'인 경우 comment tag를 벗기고 다시 해석해야 함.
            if (statePointer == -1) {
                
                // A comment that wraps "<script ", "<%" or a metadata directive is not plain text
                // and needs the handling below.
                statePointer = parsedCodes.ToLower().IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OBJECT_BEGIN);
                if (statePointer == -1) {
                    statePointer = parsedCodes.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN);
                }// end if
                
                // "metadata" marks a type-library directive, which ProcessTypeLibDirective parses.
                if (statePointer == -1) {
                    statePointer = parsedCodes.ToLower().IndexOf("metadata");

                    if (statePointer == -1) {
                        // It's not Script Tag like VBScript, just put it into the CodeList
                        fc = new SourceBlock(BLOCK_TYPE_TEXT, parsedCodes);
                        // For a multi-line comment, LineNumber is the index of its closing line,
                        // because lineIndex has already advanced.
                        fc.FileName = FileName;
                        fc.LineNumber = lineIndex;
                        Blocks.Add(fc);
                    } else {
                        ProcessTypeLibDirective(parsedCodes);
                    }// end if
                } else {
                    // The cursor is rewound to the comment's opener. The recursive call scans from
                    // just after "<!--" so the inner construct is found, and "<!--" itself comes
                    // out as leading text in that call.
                    position = ptrToTmpParseFirstLine;
                    lineIndex = tmpLineIdx;
                    currentLine = lines[lineIndex];
                    // The return matters: this call's later position handling refers to the
                    // closing line, which the recursive call has already dealt with.
                    Parse(position + SCRIPT_PARSE_TOK_COMMENT_BEGIN.Length);
                    return;
                }// end if
            } else {// Parsing Include-File tag
                // Everything after "#include" is the attribute text, e.g. ` file="a.asp" -->`.
                String includeFileStr = parsedCodes.Substring(statePointer + SCRIPT_PARSE_TOK_COMMENT_INCLUDE.Length);
                
                // 작은 따옴표를 큰 따옴표로 고쳐준다.
                includeFileStr = includeFileStr.Replace('\'','"');
                // Single quotes were replaced with double quotes so the lexer reads either quoting
                // style as one quoted name.
                CodeLexer lexer = new CodeLexer();
                lexer.SetText(includeFileStr + '\n');
                String useWord = lexer.ReadSymbol();
                String includeFileName = null;
                // file이면 상대경로이고 virtual이면 virtual 디렉토리 경로라고 인식
                String fileOrVirtual = null;
                // Symbols are scanned until "file" or "virtual" is followed directly by "=";
                // ReadFileName then takes the path, which may contain characters the symbol reader
                // would split on.
                while (useWord != null) {
                    useWord = useWord.ToLower();
                    // only expect file or virtual in option
                    if (useWord.ToLower().Equals("file") || useWord.ToLower().Equals("virtual")) {
                        
                        // The keyword decides the resolution: "file" is relative to this parser's
                        // directory, and "virtual" goes through TypeLibraryLoader.ResolvePath.
                        fileOrVirtual = useWord;
                        
                        // Check whether the '=' is next to file and virtual words
                        useWord = lexer.ReadSymbol();
                        // If the symbol after the keyword is not "=", scanning carries on from the
                        // following symbol.
                        if (useWord.Equals("=")) {
                            includeFileName = lexer.ReadFileName();
                            break;
                        }
                    }
                    useWord = lexer.ReadSymbol();
                }

                // Without a usable file or virtual attribute, an error is reported and the rest of
                // the line is left unparsed.
                if (includeFileName != null) {
                    try {

                        // Surrounding quotes are removed, e.g. "\"inc/a.asp\"" becomes
                        // "inc/a.asp".
                        if (includeFileName.StartsWith("\"")) {
                            includeFileName = includeFileName.Substring(1, includeFileName.Length - 2);
                        }
                        
                        SourceFile localFileContents = null;
                        // While BuildContext.LicenseChecked is false, the included SourceFile is
                        // also attached to the host as a child.
                        if (fileOrVirtual.Equals("file")) {
                            localFileContents = ResolveInclude(host, directory, includeFileName, false);
                            if (!BuildContext.LicenseChecked) {
                                host.AppendChild(localFileContents);
                            }
                        } else if (fileOrVirtual.Equals("virtual")) {
                            localFileContents = ResolveInclude(host, directory, includeFileName, true);
                            if (!BuildContext.LicenseChecked) {
                                host.AppendChild(localFileContents);
                            }
                        }// end if

                        // With LicenseChecked false, the include becomes one INCLUDE block that
                        // carries the SourceFile and its Name. With it true, the included file is
                        // parsed now and its blocks are spliced in.
                        if (!BuildContext.LicenseChecked) {
                            fc = new SourceBlock(BLOCK_TYPE_INCLUDE, includeFileName.Trim());
                            if (localFileContents != null) {
                                fc.Path = localFileContents.Name;
                            }
                            fc.LineNumber = lineIndex;
                            fc.Include = localFileContents;
                            Blocks.Add(fc);
                        } else {
                            // The nested parser resolves the name against this parser's directory
                            // and has its own cursor, so the outer lineIndex and currentLine are
                            // left untouched.
                            IncludeParser nestedParser = null;
                            if (fileOrVirtual.Equals("file") || fileOrVirtual.Equals("virtual")) {
                                if (fileOrVirtual.Equals("file")) {
                                    nestedParser = new IncludeParser(host, directory, includeFileName, false);
                                } else {
                                    nestedParser = new IncludeParser(host, directory, includeFileName, true);
                                }
                                // If the file was missing, the nested constructor left lineCount
                                // at 0, so this call adds nothing.
                                nestedParser.ParseAll();

                                ArrayList nestedBlocks = nestedParser.Blocks;
                                if (nestedBlocks != null){
                                    for (int i = 0; i < nestedBlocks.Count; i++){
                                        Blocks.Add(nestedBlocks[i]);
                                    }
                                }
                                // Drops the nested parser's arrays once its blocks have been
                                // copied.
                                nestedParser.lines = null;
                                nestedParser.Blocks = null;
                            }
                        }

                    } catch (ExpiredException e) {
                        // ExpiredException is passed up to ParseAll's catch, which ends the whole
                        // parse. Other exceptions below are reported, and parsing of the line
                        // continues.
                        throw e;
                    } catch (Exception e) {
                        host.ReportError(e.Message + " : " + e.StackTrace);
                    }
                } else {
                    // Here lineIndex is passed without adding 1, unlike most other error reports
                    // in this class.
                    host.ReportError(ResourceLookup.GetString("ErrInvalid_IncludedTag"), FileName, lineIndex);   //E00041=Invalid included tag format.
                    return;
                }// end if
            }// end if

            // startScriptTagIdx indexes the line holding "-->", which is currentLine at this
            // point.
            position = startScriptTagIdx + SCRIPT_PARSE_TOK_COMMENT_END.Length; // "-->".Length만큼

            // The rest of the closing line is parsed recursively only if anything remains.
            if (position >= currentLine.Length) {
                return;
            }

            Parse(position);

        } else if (aspCmdType == ANALYZE_HTML_OLEOJBECT_TYPE){// HTML OBJECT태그 분석

            // "<object " is matched case-insensitively by searching a lower-cased copy; the
            // indexes stay valid for the original line.
            position = currentLine.ToLower().IndexOf(SCRIPT_PARSE_TOK_OLEOBJECT_BEGIN, position);
            // Text before the tag is kept only when it is not blank.
            if (statePointer < position) {
                parsedCodes = currentLine.Substring(statePointer, position - statePointer);
                // 해석기가 생성한 라인과 문법위반을 검출한 라인 위치를 설정
                if (parsedCodes.Trim().Length != 0) {
                    fc = new SourceBlock(BLOCK_TYPE_TEXT, parsedCodes);
                    fc.LineNumber = lineIndex;
                    fc.FileName = FileName;
                    Blocks.Add(fc);
                }
            }

            // The opener's line and column are saved so that a client-side OBJECT can be re-parsed
            // as text from its start.
            int tmpLineIdx = lineIndex;
            int ptrToTmpParseFirstLine = position;
                
            // <OBJECT ...> 시작 태그의 끝 찾기
            startOleScriptTagIdx = currentLine.IndexOf(">", position);
            // The opening tag ends at the first ">" after "<object "; the slice includes that ">".
            if (startOleScriptTagIdx > 0) {
                parsedCodes = currentLine.Substring(position, startOleScriptTagIdx - position + 1);
            } else {
                // For an opening tag spread over lines, a further line is read only when one
                // exists; the lines are joined until one contains ">".
                String tmpStr1 = "";
                tmpStr1 = currentLine.Substring(position);
                lineIndex++;
                if (lineIndex < lineCount) { // boundary condition
                    currentLine = lines[lineIndex];
                    startOleScriptTagIdx = currentLine.IndexOf(">");
                    position = 0;
                
                    while (startOleScriptTagIdx == -1){
                        tmpStr1 += currentLine;
                        lineIndex++;
                        if (lineIndex >= lineCount) {
                            startOleScriptTagIdx = -1;
                            break;
                        }
                        currentLine = lines[lineIndex];
                        startOleScriptTagIdx = currentLine.IndexOf(">");
                        position = 0;
                    }// end while
                }// end if
                if(startOleScriptTagIdx != -1) {
                    tmpStr1 += currentLine.Substring(0, startOleScriptTagIdx + 1);
                }// end if
                parsedCodes = tmpStr1;
            }// end if
            
            String objectTagStr = parsedCodes;

            // Attributes are read from an upper-cased copy, so keys and values such as
            // "runat=Server" compare in upper case.
            CodeLexer localLexer = new CodeLexer(objectTagStr.ToUpper() + "\n");

            // Only the attributes used below are acted on; all other symbols are skipped one at a
            // time.
            String objectTokens = localLexer.ReadSymbol();
            bool runIsSet = false; 
            
            String runAtStr = null;
            String progId = null;
            
            String objectId = null;
            String objectScope = null;

            int progIdStart = 0; 
            int startPointOfReplacedString = 0; 
            
            while (objectTokens != null) {
                // PROGID and CLASSID are handled alike. The keyword's start and the lexer position
                // after the value are recorded so the span can be swapped out at the splice below.
                if (objectTokens.Equals("PROGID") || objectTokens.Equals("CLASSID")) {
                    progIdStart = localLexer.position - objectTokens.Length;
                    localLexer.ReadSymbol(); // skip the equal sign
                    // ReadToken reads the value as one token, quotes included, and quotes are
                    // stripped afterwards.
                    progId = localLexer.ReadToken();
                    startPointOfReplacedString = localLexer.position;
                    
                    if (progId.StartsWith("\"")) {
                        progId = progId.Substring(1, progId.Length - 2);
                    }
                } else if (objectTokens.Equals("ID")) {
                    localLexer.ReadSymbol();
                    objectId = localLexer.ReadSymbol();
                    if (objectId.StartsWith("\"")) {
                        objectId = objectId.Substring(1, objectId.Length - 2);
                    }
                } else if (objectTokens.Equals("SCOPE")) {
                    localLexer.ReadSymbol();
                    objectScope = localLexer.ReadSymbol();
                    if (objectScope.StartsWith("\"")) {
                        objectScope = objectScope.Substring(1, objectScope.Length - 2);
                    }
                } else if (objectTokens.Equals("RUNAT")) {
                    localLexer.ReadSymbol();
                    runAtStr = localLexer.ReadSymbol();
                    
                    if (runAtStr.StartsWith("\"")) {
                        runAtStr = runAtStr.Substring(1, runAtStr.Length - 2);
                    }

                    // Only RUNAT=SERVER makes this a server object; any other value, or no RUNAT
                    // at all, sends the tag to the client-side branch.
                    runIsSet = runAtStr.Equals("SERVER");
                }

                objectTokens = localLexer.ReadSymbol();
            }// end while
            
            // A server object has its body collected up to "</object>", is emitted as
            // non-executable text, and is registered by id, scope and ProgID.
            if (runIsSet) {
                
                // element starts as the lower-cased rest of the line after the opening tag's ">".
                String element = currentLine.Substring(startOleScriptTagIdx + 1).ToLower();

                // The close tag is searched within element first, so a tag closed on its opening
                // line needs no further lines.
                startOleScriptTagIdx = element.IndexOf(SCRIPT_PARSE_TOK_OLEOBJECT_END);
                // While on the opening line, its tail already sits in element, so it must not be
                // appended a second time.
                bool onOpeningLine = true;

                // Each pass reads the next line. Lines are appended only once they are past the
                // opening line, whose tail is already in element.
                while (startOleScriptTagIdx == -1) {
                    if (!onOpeningLine) {
                        element += currentLine;
                    }

                    onOpeningLine = false;
                    lineIndex++;
                    // boundary condition
                    if (lineIndex >= lineCount) {
                        startOleScriptTagIdx = -1;
                        break;
                    } else {
                        currentLine = lines[lineIndex];
                        startOleScriptTagIdx = currentLine.ToLower().IndexOf(SCRIPT_PARSE_TOK_OLEOBJECT_END);
                        position = 0;
                    }// end if
                }// end while
                
                // Both outcomes set position to the column just past "</object>" in currentLine
                // and cut element to end at the close tag.
                if (startOleScriptTagIdx != -1) {
                    if (!onOpeningLine) {
                        position = startOleScriptTagIdx + SCRIPT_PARSE_TOK_OLEOBJECT_END.Length;
                        element += currentLine.Substring(0, startOleScriptTagIdx + SCRIPT_PARSE_TOK_OLEOBJECT_END.Length);
                    } else {
                        // element began at column currentLine.Length - element.Length, so adding
                        // the close-tag offset and its 9 characters gives the column after it. For
                        // example, a 50-character line with a 20-character element and the close
                        // tag at offset 5 gives 30 + 5 + 9 = 44.
                        position = currentLine.Length - element.Length + startOleScriptTagIdx + SCRIPT_PARSE_TOK_OLEOBJECT_END.Length;
                        element = element.Substring(0, startOleScriptTagIdx + SCRIPT_PARSE_TOK_OLEOBJECT_END.Length);
                    }

                    // The tag is rewritten only when the mapped class differs from the ProgID in
                    // more than letter case.
                    String mappedClass = ConversionHelpers.MapComClassName(progId);
                    // mappedClass is upper-cased and compared with progId, which is already upper
                    // case from the lexer. The tag is rewritten only when the mapping changes more
                    // than letter case.
                    if(!mappedClass.ToUpper().Equals(progId) ){
                        // Keeps the tag up to the keyword, puts in class="mapped" in place of the
                        // keyword and value, then adds the rest of the tag after the value.
                        String modifyObject = objectTagStr.Substring(0, progIdStart) ;
                        modifyObject = modifyObject + "class=\"" + mappedClass + "\"";
                        modifyObject = modifyObject + objectTagStr.Substring(startPointOfReplacedString);
                        objectTagStr = modifyObject;
                    }

                    // The stored text is the possibly rewritten opening tag, the lower-cased body
                    // and the close tag, plus '\n'. LineNumber and FileName are left at their
                    // defaults.
                    fc = new SourceBlock(BLOCK_TYPE_TEXT, objectTagStr + element + '\n');
                    // Marked non-executable: the object text is output only, and the object itself
                    // is handled by the registration below.
                    fc.Executable = false;
                    Blocks.Add(fc);
                    
                    // With IsGlobalAsa set, the object is registered globally in
                    // BuildContext. Otherwise it goes to this page's host, to be regenerated
                    // later.
                    if (ConversionHelpers.IsGlobalAsa) {
                        // Registered in BuildContext, as the existing comment describes, instead
                        // of on this page's host.
                        BuildContext.RegisterObject(objectId, objectScope, progId);
                    } else {
                        // object placeholder를 나중에 다시 생성해서 처리하도록 한다.
                        host.AddScriptObject(objectId, objectScope, progId);
                    }

                    // Text after "</object>" on the closing line is parsed recursively.
                    if (position < currentLine.Length) {
                        Parse(position);
                    }
                    
                } else {
                    // Reached when no "</object>" is found before the end; the reported line is
                    // the opener's, 1-based.
                    host.ReportError(ResourceLookup.GetString("ErrInvalid_ObjectTag"), FileName, tmpLineIdx + 1);   //E00057=Invalid OBJECT tag format.
                } 
            } else {
                // A client-side OBJECT is rewound and scanned again from just after "<object ", so
                // the tag itself ends up in ordinary text blocks.
                lineIndex = tmpLineIdx;
                position = ptrToTmpParseFirstLine;
                currentLine = lines[lineIndex];
                // The recursive call's statePointer is the tag's start, so "<object " is included
                // in the text it emits.
                Parse(position + SCRIPT_PARSE_TOK_OLEOBJECT_BEGIN.Length);
                return;
            }// end if
        } else if (aspCmdType == ANALYZE_SCRIPT_TYPE){// <SCRIPT... 태그 분석
            
            // "<script " is found case-insensitively, like the OBJECT tag.
            position = currentLine.ToLower().IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OBJECT_BEGIN, position);
            // Leading text is non-literal and is kept only when it is not blank.
            if (statePointer < position) {
                parsedCodes = currentLine.Substring(statePointer, position - statePointer);
                // Empty String은 추가하지 않는다.
                if (parsedCodes.Trim().Length != 0) {
                    fc = new SourceBlock(BLOCK_TYPE_TEXT, parsedCodes);
                    fc.IsLiteral = false;
                    fc.FileName = FileName;
                    fc.LineNumber = lineIndex;
                    Blocks.Add(fc);
                }
            }

            // <SCRIPT ...> 시작 태그의 끝 찾기
            startScriptTagIdx = currentLine.IndexOf(">", position);
            
            // The opening tag runs from "<script " through the first ">".
            if (startScriptTagIdx > 0) {
                parsedCodes = currentLine.Substring(position, startScriptTagIdx + 1 - position) ;
            } else {
                // A multi-line opening tag is joined line by line until a line contains ">".
                String tmpStr1 = null;
                tmpStr1 = currentLine.Substring(position);
                lineIndex++;
                currentLine = lines[lineIndex];
                startScriptTagIdx = currentLine.IndexOf(">");
                position = 0;
                
                // ">"를 찾을때까지
                while (startScriptTagIdx == -1){
                    tmpStr1 += currentLine;
                    lineIndex++;
                    if (lineIndex >= lineCount) {
                        startScriptTagIdx = -1;
                        break;
                    }
                    currentLine = lines[lineIndex];
                    startScriptTagIdx = currentLine.IndexOf(">");
                    position = 0;
                }// end while

                if(startScriptTagIdx != -1) {
                    tmpStr1 += currentLine.Substring(0, startScriptTagIdx + 1) ;
                }
                
                parsedCodes = tmpStr1;
            }// end if

            // Attribute names and values are read lower-cased, so the comparisons below use
            // lower-case literals.
            CodeLexer vbLang = new CodeLexer(parsedCodes.ToLower() + "\n");

            // Only language, runat and src are acted on; other symbols are skipped.
            String elmToken = vbLang.ReadSymbol();
            String lang = null;
            bool runIsSet = false;
            String runAtStr = null;

            String slText = null;
            while (elmToken != null) {
                if (elmToken.Equals("language")) {
                    vbLang.ReadSymbol(); // skip the equal sign
                    lang = vbLang.ReadSymbol();
                    if (lang.StartsWith("\"")) {
                        lang = lang.Substring(1, lang.Length - 2);
                    }
                } else if (elmToken.Equals("runat")) {
                    vbLang.ReadSymbol();
                    runAtStr = vbLang.ReadSymbol();
                    if (runAtStr.StartsWith("\"")) {
                        runAtStr = runAtStr.Substring(1, runAtStr.Length - 2);
                    }
                    // runIsSet is true only for runat="server"; other values leave the script as
                    // client-side text.
                    runIsSet = runAtStr.Equals("server");
                } else if (elmToken.Equals("src")) {
                    vbLang.ReadSymbol();
                    // ReadFileName is used so a src path such as "lib/a.vbs" is read as one value.
                    slText = vbLang.ReadFileName();
                    if (slText.StartsWith("\""))
                        {
                            slText = slText.Substring(1, slText.Length - 2);
                        }
                }

                elmToken = vbLang.ReadSymbol();
            }// end while

            // A server script must name its language; otherwise the error is reported and the rest
            // of the line is dropped.
            if (runIsSet && lang == null) {
                // 오류처리
                host.ReportError(ResourceLookup.GetString("ErrInvalid_LanguageAttr"), FileName, lineIndex + 1);  //E00043=Invalid SCRIPT tag format.
                return;
            }// end if
            
            // statePointer now holds the opening line index, used as the LineNumber of an inline
            // body.
            statePointer = lineIndex;
            // attribute runat="server" set up
            if (runIsSet) {
                // vbscript bodies get BLOCK_TYPE_VBS_FUNC. Other languages are reported as
                // unsupported but still collected as BLOCK_TYPE_OTHER_SCRIPT.
                if (lang.ToLower().Equals("vbscript")) {
                    aspCmdType = BLOCK_TYPE_VBS_FUNC;
                } else {
                    // vbscript가 아닌 경우
                    host.ReportError(ResourceLookup.GetFormattedString("ErrUnsupport_Language", new object[] { lang }), FileName, lineIndex + 1);   //E00047=This file''s script language '{0}' is not supported.
                    aspCmdType = BLOCK_TYPE_OTHER_SCRIPT;
                }// end if
                
                // innerScript collects the body between the opening tag and "</script>", without
                // the close tag.
                String innerScript = "";
                
                // The rest of the opening line is lower-cased, so body text on that line is lower
                // case while text on later lines keeps its case.
                String scriptTagStr = currentLine.Substring(startScriptTagIdx + 1).ToLower();

                // '</script>'가 발견 될때까지 분석할 코드 파싱
                startScriptTagIdx = scriptTagStr.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OBJECT_END);
                // currentLine is replaced with that lower-cased tail, so when the script closes on
                // the same line, the column found below and the later recursion refer to this
                // shorter string.
                currentLine = scriptTagStr;
                while (startScriptTagIdx == -1) {
                    innerScript += currentLine;
                    lineIndex++;
                    // check boundary condition
                    if (lineIndex >= lineCount) {
                        startScriptTagIdx = -1;
                        break;
                    }
                    currentLine = lines[lineIndex];
                    startScriptTagIdx = currentLine.ToLower().IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OBJECT_END);
                    position = 0;
                }// end while

                // A body with no "</script>" before the end of the source is reported and
                // abandoned.
                if (startScriptTagIdx != -1) {
                    innerScript += currentLine.Substring(0, startScriptTagIdx);
                } else{
                    host.ReportError(ResourceLookup.GetString("ErrInvalid_ObjectTag"), FileName, lineIndex);   //E00057=Invalid OBJECT tag format.
                    return;
                }
                
                // if vbs script file was specified
                if (slText != null) {
                    // With src present, the inline body is ignored and the external file's whole
                    // text becomes the block.
                    try {
                        // With or without a leading slash, src is read from this page's folder.
                        String absFile = directory + Path.DirectorySeparatorChar + slText;

                        FileInfo fileInfo = new FileInfo(absFile);
                        
                        if (!fileInfo.Exists) {
                            host.ReportError(ResourceLookup.GetFormattedString("ErrNotFound_IncludedFile", new object[] { slText }), FileName, lineIndex);   //E00039=Can't find the included file '{0}'
                        } else {
                            // The external file is read whole with the platform default encoding,
                            // matching how included pages are read.
                            StreamReader textReader = new StreamReader(fileInfo.OpenRead(), Encoding.Default);
                            String tmpStr1 =  textReader.ReadToEnd();
                            textReader.Close();
                            fc = new SourceBlock(aspCmdType, tmpStr1);
                            // LineNumber 1 and FileName slText make line numbers for this block
                            // refer to the external file.
                            fc.LineNumber = 1;
                            fc.FileName = slText;
                            Blocks.Add(fc);
                            
                            startScriptTagIdx += SCRIPT_PARSE_TOK_SCRIPT_OBJECT_END.Length;
                        }
                    } catch (Exception e) {
                        host.ReportError(e.Message + " : " + e.StackTrace);
                    }
                } else { 
                    // An inline body block is dated to the opening tag's line and this parser's
                    // file name.
                    fc = new SourceBlock(aspCmdType, innerScript);
                    fc.LineNumber = statePointer;
                    fc.FileName = FileName;
                    Blocks.Add(fc);

                    // Moves past "</script>" so the recursion below continues after it.
                    startScriptTagIdx += SCRIPT_PARSE_TOK_SCRIPT_OBJECT_END.Length;
                }// end if
            } else {
                // A client-side script is not collected. Only the opening tag is emitted as
                // literal text, and the body and "</script>" are parsed afterwards as ordinary
                // content.
                aspCmdType = BLOCK_TYPE_TEXT;
                fc = new SourceBlock(aspCmdType, parsedCodes);
                fc.IsLiteral = true;
                fc.FileName = FileName;
                Blocks.Add(fc);
                // The ">" index plus one is the column just after the opening tag.
                startScriptTagIdx++;
            }// end if
            
            // If the line is used up, the outer loop moves on; otherwise the rest is parsed
            // recursively.
            position = startScriptTagIdx;
            if (position >= currentLine.Length) {
                return;
            }
            
            Parse(position);

        } else if (aspCmdType == ANALYZE_PLAIN_TEXT_TYPE) {
            // Collects a run of text: the rest of this line plus every following line in which
            // DetectBlockType finds no opener at column 0.
            String vbsCodeBuf = currentLine.Substring(position);
            
            // The block is dated to the first line of the run.
            statePointer = lineIndex;
            lineIndex++;
            if (lineIndex < lineCount) {
                currentLine = lines[lineIndex];
                position = 0;
                
                // A line that holds any opener, even late in the line, ends the run and is left
                // whole for the next ParseAll iteration.
                while (DetectBlockType(position) == ANALYZE_PLAIN_TEXT_TYPE) {
                    vbsCodeBuf += currentLine;
                    lineIndex++;
                    if (lineIndex >= lineCount) {
                        position = currentLine.Length;
                        break;
                    }
                    currentLine = lines[lineIndex];
                    position = 0;
                }

                // lineIndex is moved back one line so ParseAll's increment lands on the line that
                // stopped the run. When the run reached the end, it lands on lineCount and the
                // loop ends.
                if (lineIndex <= lineCount) {
                    lineIndex--;
                    position = 0;
                }
            }

            // The whole run becomes a single literal text block, line breaks included.
            fc = new SourceBlock(BLOCK_TYPE_TEXT, vbsCodeBuf);
            fc.IsLiteral = true; 
            fc.FileName = FileName; 
            fc.LineNumber = statePointer;
            
            Blocks.Add(fc);
        }// end if
    }// end Parse(int)
    
    /// <summary>
    /// Returns the ANALYZE_* code of the opener that appears earliest in the current line from
    /// column A, or plain text if there is none. Past the last line it returns 0, which Parse
    /// ignores.
    /// </summary>
    private int DetectBlockType(int A) {
        // This guard covers calls from the plain-text loop after lineIndex has moved on.
        if (lineIndex >= lineCount) { 
            return 0;
        }

        String sliceCmd = currentLine.Substring(A); 
        sliceCmd = sliceCmd.ToLower(); 
        // -2 means nothing found yet. It is chosen because it can never equal an IndexOf result,
        // including -1, so a line with no opener falls through to plain text.
        int scriptTokenFirstIdx = -2; 
        int commentTokFirstIdx = sliceCmd.IndexOf(SCRIPT_PARSE_TOK_COMMENT_BEGIN); 

        // Each found token replaces the candidate only if it comes earlier. The four tokens differ
        // in their second character, so no two can start at the same index.
        if (commentTokFirstIdx != -1) {
            scriptTokenFirstIdx = commentTokFirstIdx;
        }

        int scriptOpenTagFirstIdx = sliceCmd.IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OPE_BEGIN);
        
        if (scriptOpenTagFirstIdx != -1) {
            if (scriptTokenFirstIdx == -2) {
                scriptTokenFirstIdx = scriptOpenTagFirstIdx;
            } else if (scriptTokenFirstIdx > scriptOpenTagFirstIdx) {
                scriptTokenFirstIdx = scriptOpenTagFirstIdx;
            }
        }

        int oleObjectTagIdx = sliceCmd.ToLower().IndexOf(SCRIPT_PARSE_TOK_OLEOBJECT_BEGIN);
        
        if (oleObjectTagIdx != -1) {
            if (scriptTokenFirstIdx == -2) {
                scriptTokenFirstIdx = oleObjectTagIdx;
            } else {
                 if (scriptTokenFirstIdx > oleObjectTagIdx) {
                    scriptTokenFirstIdx = oleObjectTagIdx;
                 }
            }
        }

        int runatTagIdx = sliceCmd.ToLower().IndexOf(SCRIPT_PARSE_TOK_SCRIPT_OBJECT_BEGIN);
        
        if (runatTagIdx != -1) {
            if (scriptTokenFirstIdx == -2) {
                scriptTokenFirstIdx = runatTagIdx;
            } else {
                if (scriptTokenFirstIdx > runatTagIdx) {
                    scriptTokenFirstIdx = runatTagIdx;
                }
            }// end if
        }// end if
        
        // The winner is identified by comparing its index with each token's. For "<p><% x %><!-- c
        // -->", "<%" at 3 beats "<!--" at 10, giving the ASP command type.
        if (scriptTokenFirstIdx == commentTokFirstIdx) {
            return ANALYZE_HTML_COMMENT_TYPE;
             
        } else if (scriptTokenFirstIdx == scriptOpenTagFirstIdx) {
            return ANALYZE_ASP_CMD_TYPE;

        } else if (scriptTokenFirstIdx == oleObjectTagIdx) {
            return ANALYZE_HTML_OLEOJBECT_TYPE;
            
        } else if (scriptTokenFirstIdx == runatTagIdx) {
            return ANALYZE_SCRIPT_TYPE;    
        }
        
        // Reached when no opener occurs in the slice.
        return ANALYZE_PLAIN_TEXT_TYPE;
    
    }// end DetectBlockType(int)

    /// <summary>
    /// 문장블럭의 최종 해석 결과를 출력한다.
    /// </summary>
    public void DumpBlocks()
    {
        // Writes each block's Kind, LineNumber and Content to the console between separator lines.
        int localTokenNum = Blocks.Count;
        SourceBlock localElement = null;
        for (int index = 0; index < localTokenNum; index++)
        {
            Console.WriteLine(" ------------------------------");
            localElement = (SourceBlock) Blocks[index];
            Console.WriteLine(" \nScript ===================== ");
            Console.WriteLine(" Key ====" + localElement.Kind + "  " + localElement.LineNumber);
            Console.WriteLine(localElement.Content);
            Console.WriteLine(" *****************************\n ");
        }
    }
}

// ----------------------------------------------------------------------------

/// <summary>
/// 해석된 content를 하나의 객체로 캡슐화하여 contents 리스트에 포함시킬 클래스
/// </summary>
public class SourceBlock {
	
	/// <summary>
	/// Holds one of the parser's BLOCK_TYPE_* values.
	/// </summary>
	public int Kind;
	
	public String Label;

    // Converted include file-name
    public String Path;

    /// <summary>
    /// Set false by the parser for server OBJECT text.
    /// </summary>
    public bool Executable;

    /// <summary>
    /// The block's text. For INCLUDE blocks it is the included file name as written; for other
    /// blocks it is source text.
    /// </summary>
    public String Content;

    /// <summary> ASP 코드가 발견된 라인 위치. 
    /// 해당 content객체가 include된 객체인 경우 include 되는 파일에서의 라인 번호 위치
    /// </summary>
    public int LineNumber;

    /// <summary>
    /// Plain setter kept alongside the public field.
    /// </summary>
    public void SetExecutable(bool value) {
        this.Executable = value;
    }

    public void SetLabel(String value) {
        this.Label = value;
    }

    /// <summary>
    /// Only INCLUDE blocks set this to the referenced SourceFile.
    /// </summary>
    private SourceFile include = null;
    public String FileName = null;
    private bool isLiteral = false;
    /// <summary>
    /// Leaves Content and Kind unset; the parser fills them afterwards and applies
    /// ReplaceAspExtensions itself.
    /// </summary>
    public SourceBlock() {
        include = null;
    }
    
    /// <summary>
    /// Every block built through this constructor has its content passed through
    /// ReplaceAspExtensions, so callers pass the raw text.
    /// </summary>
    public SourceBlock(int kind, String content) {
        Kind = kind;
        Content = FileConverter.ReplaceAspExtensions(content);
    }

    /// <summary>
    /// Get or set up the included source file.
    /// </summary>
    public SourceFile Include {
        get {
            return include;
        }
        set {
            include = value;
        }
    }

    /// <summary>
    /// Returns the include's path. When the SourceFile uses the project root, that file computes
    /// the path relative to basePath; otherwise Content is used. One leading "/" is removed, e.g.
    /// "/inc/a.asp" becomes "inc/a.asp".
    /// </summary>
    public String ResolvePath(String basePath) {
        String localStrBuf = Content;
        // Content is the include name as written, which is used when there is no SourceFile or it
        // is not rooted at the project.
        if (include != null && include.UseProjectRoot) {
            localStrBuf = this.include.GetRelativePath(basePath);
        } else {
            localStrBuf = Content;
        }
        
        // Only a single leading forward slash is removed; backslashes are kept.
        if (localStrBuf.StartsWith("/")) {
            localStrBuf = localStrBuf.Substring(1);
        }

        return localStrBuf;
    }

    /// <summary>
    /// Clears the text fields but keeps Kind, LineNumber, Executable, the include reference and
    /// IsLiteral.
    /// </summary>
    public void Clear() {
        Label = null;
        Path = null;
        Content = null;
        FileName = null;
    }

    /// <summary>
    /// True for plain text runs and client-side script tags; false for text placed before ASP
    /// commands and scripts, and by default.
    /// </summary>
    public bool IsLiteral {
        get {
            return isLiteral;
        }
        set {
            isLiteral = value;
        }
    }
}
