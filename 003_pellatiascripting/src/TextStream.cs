using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace pellatia.scripting
{
	public class TextStream  
	{
		private bool atendofline;
		private bool atendofstream;

		private int column;
		private int line;
		private static string linechar = System.Environment.NewLine;

		private int iomode;
		private int format;
		private StreamReader reader;
		private StreamWriter writer;
		private string name;
		Encoding encode = Encoding.ASCII;

		public TextStream(string name)
		{
			this.name = name;
			this.iomode = FSystem.ForReading;
			init();
		}
		public TextStream(string name, int iomode )
		{
			this.name = name;
			this.iomode = iomode;
			init();
		}
		public TextStream(string name, int iomode, int format )
		{
			this.name = name;
			this.iomode = iomode;
			this.format = format;
			init();
		}
		private void init() 
		{
			try
			{
				column = 1;
				line = 1;

				System.IO.FileInfo f = new System.IO.FileInfo(name);
				encode = Encoding.ASCII;
				// Format 0 and any unlisted value fall back to ASCII.
				if(format == 0)	
				{
					encode = Encoding.ASCII;
				} 
				else if(format == -1)	
				{
					encode = Encoding.Unicode;
				} 
				else if(format == -2)	
				{
					encode = Encoding.Default;
				}
				// Check if file should be truncated
				if(f.Exists == true && iomode == FSystem.ForWriting)
				{
					// Deleting first makes ForWriting start from an empty file; OpenOrCreate alone
					// would keep trailing old bytes.
					f.Delete();
				} 
				
				if(iomode == FSystem.ForReading) 
				{
					reader = new StreamReader( f.Open(FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite), encode);
					if(encode == Encoding.Unicode) 
					{
						// Skips the two-byte byte order mark so reads start at the first
						// character; this assumes the file begins with one.
						reader.BaseStream.Position = 2;
					} 
					else 
					{
						reader.BaseStream.Position = 0;
					}
				} 
				else if(iomode == FSystem.ForWriting) 
				{
					writer = new StreamWriter( f.Open(FileMode.OpenOrCreate, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite), encode);
					writer.BaseStream.Position = 0;
				}
				else if(FSystem.ForAppending == iomode) 
				{
					writer = new StreamWriter( f.Open(FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite), encode);
					writer.BaseStream.Position = writer.BaseStream.Length;

				} 
				else
				{
					throw new Exception("Invalid file mode.");
				}
				atendofline = false;
			} 
			catch (Exception e)
			{
				throw e;
			}
		}
		public bool AtEndOfLine
		{
			get
			{
				return atendofline;
			}
		}
		public bool AtEndOfStream
		{
			get
			{
				// Only a reader recomputes the flag; a writer returns whatever was last stored,
				// which starts false.
				if(reader != null) 
				{
					if(reader.BaseStream.Position < reader.BaseStream.Length) 
					{
						atendofstream = false;
					} 
					else 
					{
						atendofstream = true;
					}
				}
				return atendofstream;
			}
		}
		public int Column
		{
			get
			{
				return column;
			}
		}
		public int Line
		{
			get
			{
				return line;
			}
		}
		public void Close()
		{
			if (reader != null)
			{
				reader.Close();
			}
			if (writer != null)
			{
				writer.Close();
			}
		}
		public string Read( int characters )
		{
			if (reader != null)
			{
				char[] buffer = new char[ characters ];
				// The cast limits positions to int, so files over 2 GB overflow here.
				int currentpos = (int)reader.BaseStream.Position;
				int count = reader.Read( buffer, 0, characters );
				CalcLineAndColum(currentpos, characters);
				// The next position adds the bytes of a byte order mark the reader skipped, as in
				// ReadLine, and of the characters read in the reader's encoding.
				Encoding enc = reader.CurrentEncoding;
				reader.BaseStream.Position = currentpos + (currentpos == 0 && enc != encode ? enc.GetPreamble().Length : 0) + enc.GetByteCount( buffer, 0, count );
				reader.DiscardBufferedData();
				if(reader.BaseStream.Position >= reader.BaseStream.Length) 
				{
					atendofline = true;
					atendofstream = true;
				}
				return new string( buffer, 0, count );
			}
			return null;
		}
		public string ReadAll()
		{
			if (reader != null)
			{
				int currentpos = (int)reader.BaseStream.Position;
				// Runs before ReadToEnd because it rewinds and consumes the same span through the
				// reader; the position is reset afterwards.
				CalcLineAndColum(currentpos, (int)(reader.BaseStream.Length - currentpos));
				reader.BaseStream.Position = currentpos;
				reader.DiscardBufferedData();
				string str = reader.ReadToEnd();
				reader.BaseStream.Position = reader.BaseStream.Length;
				column = 1;
				atendofstream = true;
				atendofline = true;
				return str;
			}
			return null;
		}
		public string ReadLine()
		{
			if (reader != null)
			{
				long currentpos = reader.BaseStream.Position;
				// ReadLine returns null at end of stream, so the byte count below throws unless
				// AtEndOfStream is checked first.
				string str = reader.ReadLine();
				line++;
				column = 1;
				atendofline = false;
				// The next position adds the bytes of a byte order mark the reader skipped (its
				// encoding then differs from the chosen one), of the line and of its own line end.
				Encoding enc = reader.CurrentEncoding;
				long nextpos = currentpos + (currentpos == 0 && enc != encode ? enc.GetPreamble().Length : 0) + enc.GetByteCount(str);
				reader.BaseStream.Position = nextpos;
				reader.DiscardBufferedData();
				nextpos += enc.GetByteCount(reader.Read() == '\r' && reader.Peek() == '\n' ? "\r\n" : "\n");
				if(nextpos >= reader.BaseStream.Length) 
				{
					atendofline = true;
					atendofstream = true;
					reader.BaseStream.Position = reader.BaseStream.Length;
				} 
				else 
				{
					reader.BaseStream.Position = nextpos;
				}
				reader.DiscardBufferedData();

				return str;
			}
			return null;
		}
		public void Skip( int characters )
		{
			if (reader != null)
			{
				Read(characters);
			}
		}
		public void SkipLine()
		{
			ReadLine();
		}
		public void Write( string str )
		{
			if (writer != null)
			{
				writer.Write( str );
			}
		}
		public void WriteBlankLines( int lines )
		{
			if (writer != null)
			{
				for (int i=0; i < lines; i++)
				{
					writer.WriteLine();
				}
			}
			// Advances the line by one however many blank lines were written, and also when no
			// writer is open.
			line++;
			column = 1;
		}
		public void WriteLine()
		{
			if (writer != null)
			{
				writer.WriteLine();
			}
			line++;
			column = 1;
		}
		public void WriteLine( string chars )
		{
			if (writer != null)
			{
				writer.WriteLine( chars );
			}
			line++;
			column = 1;
		}
		/// <summary>
		/// Moves the base stream to pos and reads len characters through the reader, so callers
		/// must restore the position, and discard the reader's buffer, afterwards.
		/// </summary>
		private void CalcLineAndColum(int pos, int len) 
		{
			if (reader != null)
			{
				char[] charbuf = new char[ len ];
				reader.BaseStream.Position = pos;
				reader.DiscardBufferedData();
				int numBytesRead = reader.Read( charbuf, 0, len );
				string s = new string( charbuf, 0, numBytesRead );
				if(s.EndsWith(linechar)) 
				{
					atendofline = true;
				} 
				// Count newlines 
				string[] l = s.Split( '\n' );
				line = line + l.Length -1;
				if(l.Length > 1) 
				{
					// Column becomes one past the last piece's length; for "ab\r\ncd" the last
					// piece is "cd" and the column is 3.
					column = l[ l.Length-1 ].Length + 1;
				} 
				else if(l.Length == 1) 
				{
					column = column + l[0].Length;
				}
			}
		}
	}
}
