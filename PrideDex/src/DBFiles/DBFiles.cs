/*
 * Reads and writes DBF attribute tables for a ShapeCollection.ShapeFileF, and builds their column
 * layouts from built-in sets or from a TableDef.xml file. Column definitions go in PolDBFDefColl,
 * and rows go in RecordDBFColl as lists of trimmed strings. The 32-byte header and descriptor
 * classes move the binary layout through BinaryReader and BinaryWriter. ReadDB reads structure and
 * rows in one pass, while ReadDBStruct and the lazy ReadAzTed/ReadDBData pair split that work, and
 * SaveDBF writes everything back with each value cut or padded to its column width. TableDef.xml,
 * found beside a given path, lists templates for LoadTableDefs, LoadTableDef and CheckTableDef.
 * The CreateCSxml methods write one-line coordinate system XML files.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using GpsToolsNET;
using GpsShapeNET;
using FileMode = System.IO.FileMode;

namespace DBFiles
{
	/// <summary>
	/// Groups the nested DBF record types and the static routines that fill or write a shape file's
	/// attribute table.
	/// </summary>
	public sealed class DBFiles
	{
		// Konstanty pro implemetaci
		const byte SizeOfTPopisSouboruDBF = 32;
		/// <summary>
		/// Byte size of one column descriptor, matching TPopisPol.WriteToStream: 11 name + 1 type +
		/// 4 address + 1 length + 1 decimals + 2 + 1 + 2 + 1 + 8 = 32.
		/// </summary>
		const byte SizeOfTPopisPol = 32;
		/// <summary>
		/// Terminates the descriptor list: the readers peek for it to stop reading descriptors, and
		/// SaveDBF writes it after the last one.
		/// </summary>
		const byte EndHeader = 13;
		/// <summary>
		/// Written by SaveDBF after the last record; the readers stop early when a record's first
		/// byte equals it, even if the header counts more rows.
		/// </summary>
		const byte EndFile = 26;
		/// <summary>
		/// One byte written in place of a character that does not fit in a byte, so the field keeps
		/// its width.
		/// </summary>
		const byte CharSpace = 32;

		// Typy sloupcu v TableDef.xml
		private enum DataTypeEnum
		{
			/// <summary>
			/// The numbers are the Type attribute values of ColumnDef elements in TableDef.xml;
			/// LoadTableDef turns each into a DBF type, width and decimals, and CheckTableDef
			/// compares against the same mapping.
			/// </summary>
			adSmallInt = 2,
			adInteger = 3,
			adSingle = 4,
			adDouble = 5,
			adBoolean = 11,
			adTinyInt = 16,
			adUnsignedTinyInt = 17,
			adUnsignedSmallInt = 18,
			adUnsignedInt = 19,
			adBigInt = 20,
			adChar = 129,
			adWChar = 130,
			adNumeric = 131
		}

		// TypeDef interval 
		public class TInterval
		{
			public byte LTyp = 0; // 0-M, 1-OM
			public int  LValueI = 0;
			public double  LValueD = 0;
			public byte RTyp = 0; // 0-M, 1-OM
			public int  RValueI = 0;
			public double  RValueD = 0;
		}

		// TypDef DBF Def
		public class TPolDBFDef
		{
			/// <summary>
			/// Trimmed name read from the descriptor, or the template name; CheckTableDef compares
			/// it by exact, case-sensitive equality.
			/// </summary>
			public string Jmeno;
			/// <summary>
			/// Field width in bytes: the readers take this many bytes per value, and SaveDBF cuts
			/// or pads each value to it and sums it into the record length.
			/// </summary>
			public byte CelkMist;
			public byte DesMist;
			/// <summary>
			/// Holds the descriptor address cut to a byte; SaveDBF recomputes addresses from the
			/// widths and does not read it.
			/// </summary>
			public byte Pozice;
			/// <summary>
			/// A space means no type yet; LoadTableDef adds a column only when its Type attribute
			/// set something else here.
			/// </summary>
			public char Typ = ' ';
			/// <summary>
			/// LoadTableDef and CheckTableDef set 1 when a value list applies (ValuesDef or a
			/// boolean column) and 2 when an interval applies.
			/// </summary>
			public byte Omezeni = 0; // 1-V, 2-I
			public TInterval Interval = new TInterval();
			/// <summary>
			/// Allowed values: "0" and "1" for boolean columns, otherwise the Value attributes from
			/// ValuesDef.
			/// </summary>
			public TPolDBFColl Values = new TPolDBFColl();
			/// <summary>
			/// The four Position fields come from a column's PositionDef element in TableDef.xml.
			/// </summary>
			public int PositionLeft = 0;
			public int PositionTop = 0;
			public int PositionWidth = 0;
			public int PositionHeight = 0;
			public int DefaultIdx = 0;
			public int DefaultIntValue = 0;
			public double DefaultDoubleValue = 0;
			public string DefaultString = "";
		}

		// TypDef individualni user info
		public class TVLSUser
		{
			public string Jmeno;
			public string Heslo;
			public byte Prava;
		}

		// TypeDef coll DBF Def 
		public class TPolDBFDefColl : System.Collections.CollectionBase
		{
			/// <summary>
			/// LoadTableDef sets this when the template has a PositionDef element with a Defined
			/// attribute of any value; CheckTableDef copies its own finding here.
			/// </summary>
			public bool PositionDef = false;

			public virtual void Add(TPolDBFDef PolDBF)
			{ 
				base.List.Add(PolDBF); 
			}

			public virtual TPolDBFDef this[int Index]
				{
					get
					{
						return (TPolDBFDef) base.List[Index];
					} 
				}
		}

		// TypeDef coll VLS Users 
		public class TVLSUsers : System.Collections.CollectionBase
		{
			public virtual void Add(TVLSUser VLSUser)
			{ 
				base.List.Add(VLSUser); 
			}

			public virtual TVLSUser this[int Index]
			{
				get
				{
					return (TVLSUser) base.List[Index];
				} 
			}
		}
	
		// TypePol pro zaznam DBF
		public class TPolDBF
		{
			public string Hodnota = "";
		}

		// TypeDef coll TPolDBF 
		public class TPolDBFColl : System.Collections.CollectionBase
		{
			public int ID = 0;

			/// <summary>
			/// Each collection is one record: the readers add one TPolDBF per column in
			/// PolDBFDefColl order, and SaveDBF pairs value i with definition i to find its width.
			/// </summary>
			public virtual void Add(TPolDBF PolDBF)
			{ 
				base.List.Add(PolDBF); 
			}

			public virtual TPolDBF this[int Index]
				{
					get
					{
						return (TPolDBF) base.List[Index];
					} 
				}
		}

		// TypeDef coll TPolDBFColl 
		public class TRecordDBFColl : System.Collections.CollectionBase
		{
			/// <summary>
			/// Records in file order; rows flagged as deleted are left out, so the count can be
			/// below the header's record count.
			/// </summary>
			public virtual void Add(TPolDBFColl RecordDBF)
			{ 
				base.List.Add(RecordDBF); 
			}

			public virtual TPolDBFColl this[int Index]
				{
					get
					{
						return (TPolDBFColl) base.List[Index];
					} 
				}
		}

		// popisuje poèáteèní strukturu ukládanou v DBF tabulce
		public class TPopisSouboruDBF		// 32 bajtù
		{
			public byte IdDBF ;				// aktuálnì je pouze hodnota 0x03 pro verzi dBaseIII+ bez memofieldù
			public byte Rok;				// posledni zmìna DBF souboru (rok - 1900)
			public byte Mesic;				// posledni zmìna DBF souboru (mìsíc)
			public byte Den;				// posledni zmìna DBF souboru (den)
			public int  PocetZaznamu;		// 4 byty pocitáno od 1
			public ushort DelkaZahlavi;
			public ushort DelkaZaznamu;		// souèet délek v bytech jednotlivých položek (nemusí se shodat s PocetZaznamu*PocetByte v položkách, je tot 1 byte na zaznam smazán/nasmazán)
			public byte[] Rezerva1;			// rezerva	20 bajtù 

			// Inicializace/Pøiøazení
			public void Start()
			{
				// Must run before WriteToStream, which writes all 20 reserve bytes; ReadFromStream
				// skips them without filling the array.
				Rezerva1 = new byte[20];
				for(int i = 0; i < 20; i++)
					Rezerva1[i] = 0;
			}

			// Z³oøit do streamu
			public void WriteToStream(BinaryWriter w)
			{
				// The field widths give 1+1+1+1+4+2+2+20 = 32 bytes, the value of
				// SizeOfTPopisSouboruDBF; BinaryWriter writes the int and the ushorts
				// little-endian.
				w.Write(IdDBF);
				w.Write(Rok);
				w.Write(Mesic);
				w.Write(Den);
				w.Write(PocetZaznamu);
				w.Write(DelkaZahlavi);
				w.Write(DelkaZaznamu);
				for(int i = 0; i < 20; i++)
					w.Write(Rezerva1[i]);
			}

			// Pøeèíst ze streamu
			public void ReadFromStream(BinaryReader w)
			{
				// Reads the same 32-byte layout, which leaves the stream at the first column
				// descriptor.
				IdDBF	 = w.ReadByte();			// Identifikátor formátu DBF souboru
				Rok		 = w.ReadByte();			// Rok
				Mesic	 = w.ReadByte();			// Mesic
				Den		 = w.ReadByte();			// Den
				PocetZaznamu  = w.ReadInt32();		// Poèet záznamù(rekordù) v tabulce
				DelkaZahlavi  = w.ReadUInt16();		// Délka záhlaví v bajtech
				DelkaZaznamu  = w.ReadUInt16();		// Délka záznamu v bajtech
				w.ReadBytes(20);					// Rezerva
			}
		}

		// popisuje strukturu záznamu
		public class TPopisPol					// 32 bajtù
		{
			/// <summary>
			/// SaveDBF copies at most 11 name bytes and fills the rest with zeros.
			/// </summary>
			public byte[] JmenoPolozky;			// asci jmeno pole max 10 znaku + 1 znak ukonceni (0)
			public byte TypPolozky;				// asci znak C - charakter, N - numeric, L - logical, D - data ulozeno je YYYYMMDD
			/// <summary>
			/// SaveDBF writes a running offset that starts at 1, because byte 0 of every record is
			/// the deletion flag.
			/// </summary>
			public int  AdresaPolozky;			// adresa pole relativnì od 1, 0 je yyymmdd(1 byte) a flag smazano (je to v souvislosti s PolDelkaZaznamu a souètem velikostí jednotlivých polí)
			public byte DelkaPolozky;			// max 255 znakù, nula je yyyymmdd
			public byte PocetDesMist;			// poèet desetinných míst
			public byte[] Rezerva2;				// rezerva (2 Byte)
			public byte IdPracOblasti;			// pracovni oblast
			public byte[] Rezerva3;				// rezerva (2 Byte)
			public byte SetFieldsFlag;			// setfields flag
			public byte[] Rezerva4;				// rezerva (8 Byte)

			// Inicializace/Pøiøazení
			public void Start()
			{
				// Allocates the arrays that ReadFromStream writes into and WriteToStream reads;
				// without it both methods fail on a null array.
				JmenoPolozky = new byte[11];
				for(int i = 0; i < 11; 	i++)
					JmenoPolozky[i] = 0;
				Rezerva2 = new byte[2];
				for(int i = 0; i < 2; 	i++)
					Rezerva2[i] = 0;
				Rezerva3 = new byte[2];
				for(int i = 0; i < 2; 	i++)
					Rezerva3[i] = 0;

				IdPracOblasti = 0;
				SetFieldsFlag = 0;

				Rezerva4 = new byte[8];
				for(int i = 0; i < 8; 	i++)
					Rezerva4[i] = 0;
			}

			// Z³oøit do streamu
			public void WriteToStream(BinaryWriter w)
			{
				// Writes 32 bytes in the same order ReadFromStream reads them.
				for	(int i = 0; i < 11; i++)
					w.Write(JmenoPolozky[i]);
				w.Write(TypPolozky);
				w.Write(AdresaPolozky);
				w.Write(DelkaPolozky);
				w.Write(PocetDesMist);
				for	(int i = 0; i < 2; i++)
					w.Write(Rezerva2[i]);
				w.Write(IdPracOblasti);
				for	(int i = 0; i < 2; i++)
					w.Write(Rezerva3[i]);
				w.Write(SetFieldsFlag);
				for	(int i = 0; i < 8; i++)
					w.Write(Rezerva4[i]);
			}

			// Pøeèíst ze streamu
			public void ReadFromStream(BinaryReader w)
			{
				// Zero bytes in the name become spaces so the caller's Trim removes them. The
				// readers reuse one instance for all descriptors, so each call overwrites every
				// name byte.
				for	(int i = 0; i < 11; i++)
				{
					JmenoPolozky[i] = w.ReadByte();
					if	(JmenoPolozky[i] == 0)
						JmenoPolozky[i] = 32;
				}
				TypPolozky	 = w.ReadByte();
				AdresaPolozky = w.ReadInt32();
				DelkaPolozky = w.ReadByte();
				PocetDesMist = w.ReadByte();
				w.ReadBytes(2);
				IdPracOblasti = w.ReadByte();
				w.ReadBytes(2);
				SetFieldsFlag  = w.ReadByte();
				w.ReadBytes(8);
			}
		}

		/// <summary>
		/// Full load: clears the rows, appends one definition per descriptor to PolDBFDefColl
		/// without clearing it, stores the header counts, reads the rows and sets LoadedDB. The
		/// extension is forced to .dbf, so "roads.shp" reads "roads.dbf"; a missing file changes
		/// nothing except the cleared rows.
		/// </summary>
		public static void ReadDB(ShapeCollection.ShapeFileF mShapeFile, string JmDBF)
		{
			TRecordDBFColl RecordDBFColl = mShapeFile.RecordDBFColl;
			RecordDBFColl.Clear();

			string DBFName = Path.ChangeExtension(JmDBF, ".dbf");
			if(File.Exists(DBFName) == true)
			{
				FileStream DBFile = new FileStream(DBFName, FileMode.Open);
				BinaryReader DBFileReader = new BinaryReader(DBFile);

				try
				{
					int i;
					TPopisSouboruDBF PopisSouboruDBF = new TPopisSouboruDBF();
					PopisSouboruDBF.Start();
					TPopisPol PopisPol = new TPopisPol();
					PopisPol.Start();

					PopisSouboruDBF.ReadFromStream(DBFileReader);
					Encoding ASCIIcp = Encoding.ASCII;

					// PeekChar looks at the next character through the reader's encoding without
					// moving on, so descriptors are read until the terminator byte 13 comes next.
					while(DBFileReader.PeekChar() != EndHeader)
					{	
						PopisPol.ReadFromStream(DBFileReader);

						TPolDBFDef temp = new TPolDBFDef();
						// ASCII-decode the 11 name bytes. For example, "ID" followed by nine zero
						// bytes becomes "ID" plus nine spaces after ReadFromStream, and "ID" after
						// Trim.
						temp.Jmeno = ASCIIcp.GetString(PopisPol.JmenoPolozky, 0, PopisPol.JmenoPolozky.Length);
						//REMOVE GARBAGE AFTER TRIM
						temp.Jmeno = temp.Jmeno.Trim();
						temp.Typ = (char) PopisPol.TypPolozky;
						temp.Pozice = (byte) PopisPol.AdresaPolozky;
						temp.CelkMist = PopisPol.DelkaPolozky;
						temp.DesMist = PopisPol.PocetDesMist;
						mShapeFile.PolDBFDefColl.Add(temp);
					}

					// Consume the 13 terminator so the next byte read is the first record's
					// deletion flag.
					DBFileReader.ReadByte(); // Read the 0D
					mShapeFile.LoadPocetZaznamu = PopisSouboruDBF.PocetZaznamu;
					mShapeFile.LoadDelkaZaznamu = PopisSouboruDBF.DelkaZaznamu;
					for(i = 0; i < PopisSouboruDBF.PocetZaznamu; i++)
					{
						byte ByteValue = 0;
						// The first byte of each record is its deletion flag, not field data.
						ByteValue = DBFileReader.ReadByte();
						if	(ByteValue == EndFile)
							break;
						// 0x2A ('*') marks a deleted row. Its remaining DelkaZaznamu - 1 bytes are
						// skipped because the flag is already read, so a 25-byte record skips 24.
						// Math.Max keeps a zero length from going negative.
						if	(ByteValue == 0x2A)
						{
							DBFileReader.ReadBytes(Math.Max(0, PopisSouboruDBF.DelkaZaznamu - 1));
							continue;
						}

						TPolDBFColl PolDBFColl;
						PolDBFColl = new TPolDBFColl();
						string tempStr;
						for(int j = 0; j < mShapeFile.PolDBFDefColl.Count; j++)
						{
							TPolDBF PolDBF = new TPolDBF();
							byte[] FieldBytes;
							// Fields are located by adding up CelkMist in definition order; the
							// descriptor addresses are not used here.
							FieldBytes = DBFileReader.ReadBytes(mShapeFile.PolDBFDefColl[j].CelkMist);
							StringBuilder tempStr1 = new StringBuilder();
							int i1;
							for(i1 = 0; i1 < FieldBytes.Length; i1++)
								tempStr1.Append(Convert.ToChar(FieldBytes[i1]));
							tempStr = tempStr1.ToString();
							PolDBF.Hodnota = tempStr.Trim();
							PolDBFColl.Add(PolDBF);
						}
						RecordDBFColl.Add(PolDBFColl);
					}
					// Marks the table as loaded, so a later ReadAzTed does not read the rows a
					// second time.
					mShapeFile.LoadedDB = true;
				}
				finally
				{
					// Closing the reader also closes the FileStream beneath it.
					DBFileReader.Close();
				}
			}
		}

		/// <summary>
		/// When fewer rows exist than PocetObj but at least one exists, copies the last row's
		/// values until the counts match, then rewrites the file. For example, 3 rows and PocetObj
		/// 5 add two copies of row 2. With no rows or enough rows, nothing happens and nothing is
		/// saved.
		/// </summary>
		public static void CheckNumberOfObj(ShapeCollection.ShapeFileF mShapeFile, int PocetObj, string JmDBF)
		{
			if(PocetObj > mShapeFile.RecordDBFColl.Count && mShapeFile.RecordDBFColl.Count > 0)
			{
				for(int i = mShapeFile.RecordDBFColl.Count; i < PocetObj; i++)
				{
					TPolDBFColl PolDBFColl;
					PolDBFColl = new TPolDBFColl();
					for(int j = 0; j < mShapeFile.PolDBFDefColl.Count; j++)
					{
						TPolDBF PolDBF = new TPolDBF();
						// Count-1 grows as copies are appended, but each copy holds the same
						// values, so every added row equals the original last row.
						string TempStr = mShapeFile.RecordDBFColl[mShapeFile.RecordDBFColl.Count-1][j].Hodnota;
						PolDBF.Hodnota = TempStr.Trim();
						PolDBFColl.Add(PolDBF);
					}
					mShapeFile.RecordDBFColl.Add(PolDBFColl);
				}
				// JmDBF goes to SaveDBF unchanged, without the .dbf extension change the readers
				// apply.
				SaveDBF(JmDBF, mShapeFile, PocetObj);
			}
		}

		/// <summary>
		/// Reads only the rows, using PolDBFDefColl, LoadPocetZaznamu and LoadDelkaZaznamu from an
		/// earlier ReadDBStruct. It appends to RecordDBFColl without clearing it first.
		/// </summary>
		public static void ReadDBData(ShapeCollection.ShapeFileF mShapeFile, string JmDBF)
		{
			string DBFName = Path.ChangeExtension(JmDBF, ".dbf");
			if(File.Exists(DBFName) == true)
			{
				FileStream DBFile = new FileStream(DBFName, FileMode.Open);
				BinaryReader DBFileReader = new BinaryReader(DBFile);

				try
				{
					int i;
					Encoding ASCIIcp = Encoding.ASCII;

					TPopisSouboruDBF PopisSouboruDBF = new TPopisSouboruDBF();
					PopisSouboruDBF.Start();
					TPopisPol PopisPol = new TPopisPol();
					PopisPol.Start();

					PopisSouboruDBF.ReadFromStream(DBFileReader);
					// Descriptors are parsed only to move past the header; their values are
					// discarded.
					while(DBFileReader.PeekChar() != EndHeader)
						PopisPol.ReadFromStream(DBFileReader);
					DBFileReader.ReadByte();

					// The bound is the count stored by the earlier structure read, not the header
					// just read.
					for(i = 0; i < mShapeFile.LoadPocetZaznamu; i++)
					{
						byte ByteValue = 0;
						ByteValue = DBFileReader.ReadByte();
						if	(ByteValue == EndFile)
							break;
						if	(ByteValue == 0x2A)
						{
							DBFileReader.ReadBytes(Math.Max(0, mShapeFile.LoadDelkaZaznamu - 1));
							continue;
						}

						TPolDBFColl PolDBFColl;
						PolDBFColl = new TPolDBFColl();
						string tempStr;
						for(int j = 0; j < mShapeFile.PolDBFDefColl.Count; j++)
						{
							TPolDBF PolDBF = new TPolDBF();
							byte[] FieldBytes;
							FieldBytes = DBFileReader.ReadBytes(mShapeFile.PolDBFDefColl[j].CelkMist);
							StringBuilder tempStr1 = new StringBuilder();
							int i1;
							for(i1 = 0; i1 < FieldBytes.Length; i1++)
								tempStr1.Append(Convert.ToChar(FieldBytes[i1]));
							tempStr = tempStr1.ToString();
							PolDBF.Hodnota = tempStr.Trim();
							PolDBFColl.Add(PolDBF);
						}
						mShapeFile.RecordDBFColl.Add(PolDBFColl);
					}
				}
				finally
				{
					DBFileReader.Close();
				}
			}

		}

		/// <summary>
		/// Loads rows on first use, with LayearName as the base path. LoadedDB is set even when no
		/// .dbf exists, because ReadDBData then returns silently, so the read is not tried again.
		/// </summary>
		public static void ReadAzTed(ShapeCollection.ShapeFileF mShapeFile)
		{
			if	(mShapeFile.LoadedDB == false)
			{
				ReadDBData(mShapeFile, mShapeFile.LayearName);
				mShapeFile.LoadedDB = true;
			}

		}

		/// <summary>
		/// Reads only the header and descriptors into PolDBFDefColl and the Load counts. It leaves
		/// rows and LoadedDB untouched, so ReadAzTed can fetch the rows later.
		/// </summary>
		public static void ReadDBStruct(ShapeCollection.ShapeFileF mShapeFile, string JmDBF)
		{
			string DBFName = Path.ChangeExtension(JmDBF, ".dbf");
			if(File.Exists(DBFName) == true)
			{
				FileStream DBFile = new FileStream(DBFName, FileMode.Open);
				BinaryReader DBFileReader = new BinaryReader(DBFile);

				try
				{
					TPopisSouboruDBF PopisSouboruDBF = new TPopisSouboruDBF();
					PopisSouboruDBF.Start();
					TPopisPol PopisPol = new TPopisPol();
					PopisPol.Start();

					PopisSouboruDBF.ReadFromStream(DBFileReader);
					Encoding ASCIIcp = Encoding.ASCII;

					while(DBFileReader.PeekChar() != EndHeader)
					{	
						PopisPol.ReadFromStream(DBFileReader);

						TPolDBFDef temp = new TPolDBFDef();
						temp.Jmeno = ASCIIcp.GetString(PopisPol.JmenoPolozky, 0, PopisPol.JmenoPolozky.Length);
						//REMOVE GARBAGE AFTER TRIM
						temp.Jmeno = temp.Jmeno.Trim();
						temp.Typ = (char) PopisPol.TypPolozky;
						temp.Pozice = (byte) PopisPol.AdresaPolozky;
						temp.CelkMist = PopisPol.DelkaPolozky;
						temp.DesMist = PopisPol.PocetDesMist;
						mShapeFile.PolDBFDefColl.Add(temp);
					}

					mShapeFile.LoadPocetZaznamu = PopisSouboruDBF.PocetZaznamu;
					mShapeFile.LoadDelkaZaznamu = PopisSouboruDBF.DelkaZaznamu;
				}
				finally
				{
					DBFileReader.Close();
				}			
			}				
		}

		/// <summary>
		/// Deletes and recreates JmDBF as given. It writes the header, the descriptors, the 13
		/// terminator, the rows and the 26 end marker. The only return is true; exceptions from
		/// opening the file propagate.
		/// </summary>
		public static bool SaveDBF(string JmDBF, ShapeCollection.ShapeFileF mujShapeFile, int PocetObjektu)
		{
			if(File.Exists(JmDBF) == true)
			{
				File.Delete(JmDBF);
			}
			FileStream DBFsw;
			BinaryWriter DBFile;
			DBFsw = new FileStream(JmDBF, FileMode.Create);
			DBFile = new BinaryWriter(DBFsw);

			ushort DelkaZahlavi;
			ushort DelkaZaznamu;
			ushort Mesice;
			ushort Dny;
			ushort Roky;
			int i;
			int j;
			int Cit;

			TPopisSouboruDBF PopisSouboruDBF = new TPopisSouboruDBF();
			PopisSouboruDBF.Start();
			TPopisPol PopisPol = new TPopisPol();
			PopisPol.Start();

			// Header length is 32 + 32 per column + 1 terminator, so 3 columns give 129. Record
			// length is 1 flag byte plus the widths, so widths 4, 8 and 10 give 23.
			DelkaZahlavi = SizeOfTPopisSouboruDBF + 1;				// 1 = CR na konci
			DelkaZaznamu = 1;										// 1 = mazat bajt ('*')
			for(i = 0; i < mujShapeFile.PolDBFDefColl.Count; i++)
			{
				DelkaZahlavi += SizeOfTPopisPol;
				DelkaZaznamu += mujShapeFile.PolDBFDefColl[i].CelkMist;
			}
			
			// Stamped from the local clock; a year Y is stored as Y - 1900 in one byte.
			DateTime dt = System.DateTime.Now;
			Mesice = (ushort) dt.Month;
			Dny = (ushort) dt.Day;
			Roky = (ushort) (dt.Year - 1900);

			PopisSouboruDBF.IdDBF = 0x03;							// verze dBaseIII+ bez memofieldù
			PopisSouboruDBF.Rok = (byte) Roky;
			PopisSouboruDBF.Mesic = (byte) Mesice;
			PopisSouboruDBF.Den = (byte) Dny;
			// The header counts the rows written below: PocetObjektu when the stored records are
			// fewer and there is a last one to repeat, else the stored records.
			PopisSouboruDBF.PocetZaznamu = (mujShapeFile.RecordDBFColl.Count > 0) ? Math.Max(mujShapeFile.RecordDBFColl.Count, PocetObjektu) : 0;
			PopisSouboruDBF.DelkaZahlavi = DelkaZahlavi;
			PopisSouboruDBF.DelkaZaznamu = DelkaZaznamu;

			PopisSouboruDBF.WriteToStream(DBFile);

			// Offsets start at 1 after the flag byte and grow by each width, so widths 4 and 8
			// give addresses 1 and 5.
			Cit = 1;
			for(i = 0; i < mujShapeFile.PolDBFDefColl.Count; i++)
			{
				// An exception in one column's descriptor is swallowed and the loop goes on
				// without advancing Cit.
				try
				{
					// Names are cut to the 11-byte slot, and a non-ASCII character becomes '?', so
					// every column the header counts gets its descriptor.
					byte[] Jmeno = Encoding.ASCII.GetBytes(mujShapeFile.PolDBFDefColl[i].Jmeno);
					for(j = 0; j < Jmeno.Length && j < 11; j++)
					{
						PopisPol.JmenoPolozky[j] = Jmeno[j];
					}
					// Zero-fill the rest of the slot, so "PERIMETER" (9 bytes) gets 2 zeros and
					// the previous column's longer name does not show through.
					for(j = Math.Min(Jmeno.Length, 11); j < 11; j++)
					{
						PopisPol.JmenoPolozky[j] = 0;
					}

					// The type char is converted to a signed byte, which throws for characters
					// above 127; the surrounding catch handles that.
					PopisPol.TypPolozky = (byte) Convert.ToSByte(mujShapeFile.PolDBFDefColl[i].Typ);
					PopisPol.AdresaPolozky = Cit;
					PopisPol.DelkaPolozky = mujShapeFile.PolDBFDefColl[i].CelkMist;
					PopisPol.PocetDesMist = mujShapeFile.PolDBFDefColl[i].DesMist;
					PopisPol.WriteToStream(DBFile);
					Cit += mujShapeFile.PolDBFDefColl[i].CelkMist;
				}
				catch
				{
				}

			}

			DBFile.Write(EndHeader);

			int PocetZapisu;
			// Row count is the larger of the stored records and PocetObjektu. With no stored
			// records and PocetObjektu above zero, indexing Count-1 throws inside the try and no
			// row bytes are written, which matches the header count of 0.
			if(mujShapeFile.RecordDBFColl.Count < PocetObjektu)
			{
				PocetZapisu = PocetObjektu;
			}
			else
			{
				PocetZapisu = mujShapeFile.RecordDBFColl.Count;
			}

			for(Cit = 0; Cit < PocetZapisu; Cit++)
			{
				try
				{
					TPolDBFColl mujPolDBFColl;
					// Rows past the stored ones repeat the last stored record, so 2 stored rows
					// and PocetObjektu 4 write rows 2 and 3 as copies of row 1.
					if(Cit < mujShapeFile.RecordDBFColl.Count)
					{
						mujPolDBFColl = mujShapeFile.RecordDBFColl[Cit];
					}
					else
					{
						mujPolDBFColl = mujShapeFile.RecordDBFColl[mujShapeFile.RecordDBFColl.Count-1];
					}

					// Writes 0 as the flag; the readers treat any flag other than 0x2A and 26 as a
					// live row.
					byte mazat = 0;
					DBFile.Write(mazat);

					for(i = 0; i < mujPolDBFColl.Count; i++)
					{
						try
						{
							TPolDBF mujPolDBF = mujPolDBFColl[i];
							string pomStr = mujPolDBF.Hodnota;
						
							// Longer values are cut to CelkMist and shorter ones padded with
							// trailing spaces, so "ABCDEFGH" at width 5 becomes "ABCDE" and "7" at
							// width 4 becomes "7" plus three spaces.
							if(pomStr.Length > mujShapeFile.PolDBFDefColl[i].CelkMist)
							{
								char[] Ref = new char[mujShapeFile.PolDBFDefColl[i].CelkMist];
								pomStr.CopyTo(0, Ref, 0, mujShapeFile.PolDBFDefColl[i].CelkMist);
								pomStr = "";
								int l;
								for(l = 0; l < mujShapeFile.PolDBFDefColl[i].CelkMist; l++)		
									pomStr += Ref[l];
							}
							else
							{
								//enable smaller values
								while(pomStr.Length < mujShapeFile.PolDBFDefColl[i].CelkMist)
									pomStr += " ";
							}
							int k;
							for(k = 0; k < pomStr.Length; k++)
							{
								try
								{
									// Convert.ToByte throws for chars above 255, so 'é' (U+00E9)
									// is written as byte 0xE9 while 'č' (U+010D) falls through to
									// a space.
									DBFile.Write(Convert.ToByte(pomStr[k]));
								}
								catch
								{
									try
									{
										// CharSpace is a byte constant, so one byte is written and
										// the field keeps its width.
										DBFile.Write(CharSpace);
									}
									catch
									{
									}
								}
							}
						}
						catch
						{
							// If reading or cutting the value fails, for example on a null
							// Hodnota, the field is filled with CelkMist spaces so the next fields
							// stay aligned.
							string pomStr = "";
							while(pomStr.Length < mujShapeFile.PolDBFDefColl[i].CelkMist)
								pomStr += " ";
							int k;
							for(k = 0; k < pomStr.Length; k++)
							{
								try
								{
									DBFile.Write(Convert.ToByte(pomStr[k]));
								}
								catch
								{
									try
									{
										DBFile.Write(CharSpace);
									}
									catch
									{
									}
								}
							}
						}
					}

				}
				catch
				{

				}

			}
			// End marker after the last row; the readers stop when they meet it as a flag byte.
			DBFile.Write(EndFile);

			DBFile.Flush();
			// Closing the writer also closes DBFsw.
			DBFile.Close();
			DBFsw.Close();

			return true;
		}

		/// <summary>
		/// Fills Items from the templates in TableDef.xml, which sits in the same directory as
		/// TableDefname, so "C:\data\roads.shp" reads "C:\data\TableDef.xml". A null name or a
		/// missing file adds nothing.
		/// </summary>
		public static void LoadTableDefs(string TableDefname, System.Windows.Forms.ComboBox.ObjectCollection Items)
		{
			if(TableDefname == null)
				return;

			TableDefname = Path.GetDirectoryName(TableDefname);
			TableDefname += @"\TableDef.xml";

			if(System.IO.File.Exists(TableDefname) == true)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(TableDefname);				
				if	(doc.HasChildNodes)
				{
					// The root must be Project and its first child ProjectDef; an XML comment
					// placed before ProjectDef makes FirstChild fail that name check.
					XmlNode ProjectNode = doc.DocumentElement;
					if	(ProjectNode != null && ProjectNode.Name == "Project")
					{
						if	(ProjectNode.ChildNodes.Count > 0)
						{
							XmlNode ProjectDefNode = ProjectNode.FirstChild;
							if	(ProjectDefNode != null && ProjectDefNode.Name == "ProjectDef")
							{
								if	(ProjectDefNode.ChildNodes.Count > 0)
								{
									int i = 0;
									for(i = 0; i < ProjectDefNode.ChildNodes.Count; i++)
									{
										if	(ProjectDefNode.ChildNodes[i].Name == "TableDef")
										{
											// Only TableDef elements with child nodes are listed,
											// the same ones LoadTableDef counts, so list position
											// i matches its index i.
											if	(ProjectDefNode.ChildNodes[i].ChildNodes.Count > 0)
											{
												XmlNode TableDefNode = ProjectDefNode.ChildNodes[i];

												string Jmeno = "";
												string Popis = "";
												// Description is shown when present and non-empty,
												// otherwise Name; a repeated attribute name keeps
												// the last value.
												for(int j = 0; j < TableDefNode.Attributes.Count; j++)
												{
													switch(TableDefNode.Attributes[j].Name)
													{
														case "Name":
															Jmeno = TableDefNode.Attributes[j].InnerText;
															break;
														case "Description":
															Popis = TableDefNode.Attributes[j].InnerText;
															break;
													}
												}
												// One entry for every template LoadTableDef counts.
												Items.Add((Popis != "") ? Popis : Jmeno);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends the columns of the index-th TableDef element that has children, counting from 0
		/// as LoadTableDefs lists them. PolDBFDefColl is not cleared first.
		/// </summary>
		public static void LoadTableDef(string TableDefname, int index, ShapeCollection.ShapeFileF mujShapeFile)
		{
			if(TableDefname == null)
				return;
			TableDefname = Path.GetDirectoryName(TableDefname);
			TableDefname += @"\TableDef.xml";

			if(System.IO.File.Exists(TableDefname) == true)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(TableDefname);				
				if	(doc.HasChildNodes)
				{
					XmlNode ProjectNode = doc.DocumentElement;
					if	(ProjectNode != null && ProjectNode.Name == "Project")
					{
						if	(ProjectNode.ChildNodes.Count > 0)
						{
							XmlNode ProjectDefNode = ProjectNode.FirstChild;
							if	(ProjectDefNode != null && ProjectDefNode.Name == "ProjectDef")
							{
								if	(ProjectDefNode.ChildNodes.Count > 0)
								{
									int i = 0;
									int j = -1;
									for(i = 0; i < ProjectDefNode.ChildNodes.Count; i++)
									{
										if	(ProjectDefNode.ChildNodes[i].Name == "TableDef")
										{
											if	(ProjectDefNode.ChildNodes[i].ChildNodes.Count > 0)
											{
												// j counts only the TableDef elements that have
												// children, so elements without children do not
												// shift the index.
												j++;
												if	(j != index)
													continue;

												XmlNode TableDefNode = ProjectDefNode.ChildNodes[i];

												for(int k = 0; k < TableDefNode.ChildNodes.Count; k++)
												{
													if	(TableDefNode.ChildNodes[k].Name == "PositionDef")
													{
														for(int l = 0; l < TableDefNode.ChildNodes[k].Attributes.Count; l++)
														{
															if	(TableDefNode.ChildNodes[k].Attributes[l].Name == "Defined")
															{
																mujShapeFile.PolDBFDefColl.PositionDef = true;
																break;
															}
														}
													}
													else if	(TableDefNode.ChildNodes[k].Name == "ColumnDef")
													{
														TPolDBFDef temp = new TPolDBFDef();
														int Type = 0;
														// Attributes are read in document order, and
														// Precision and Size only apply when Type was
														// already seen. Precision="30" placed before
														// Type="129" is ignored and leaves a width of 0.
														for(int l = 0; l < TableDefNode.ChildNodes[k].Attributes.Count; l++)
														{
															switch(TableDefNode.ChildNodes[k].Attributes[l].Name)
															{
																case "Name":
																	temp.Jmeno = TableDefNode.ChildNodes[k].Attributes[l].InnerText;
																	break;
																case "Type":
																	// Convert.ToInt16 throws FormatException on
																	// non-numeric text, and nothing in this method
																	// catches it.
																	Type = Convert.ToInt16(TableDefNode.ChildNodes[k].Attributes[l].InnerText);
																	switch (Type)
																	{
																		case (int)DataTypeEnum.adSmallInt:
																		case (int)DataTypeEnum.adInteger:
																		case (int)DataTypeEnum.adTinyInt:
																		case (int)DataTypeEnum.adUnsignedTinyInt:
																		case (int)DataTypeEnum.adUnsignedSmallInt:
																		case (int)DataTypeEnum.adUnsignedInt:
																			// Integer types become N with width 10 and no
																			// decimals; CheckTableDef expects the same values.
																			temp.Typ = 'N';
																			temp.CelkMist = 10;
																			temp.DesMist = 0;
																			break;
																		case (int)DataTypeEnum.adBigInt:
																			temp.Typ = 'N';
																			temp.CelkMist = 20;
																			temp.DesMist = 0;
																			break;
																		case (int)DataTypeEnum.adSingle:
																		case (int)DataTypeEnum.adDouble:
																			temp.Typ = 'N';
																			temp.CelkMist = 20;
																			temp.DesMist = 8;
																			break;
																		// Boolean becomes type 'B', width 1, limited to the
																		// values "0" and "1".
																		case (int)DataTypeEnum.adBoolean:
																			temp.Typ = 'B';
																			temp.CelkMist = 1;
																			temp.DesMist = 0;
																			temp.Omezeni = 1;
																			TPolDBF PolDBF;
																			PolDBF = new TPolDBF();
																			PolDBF.Hodnota  = "0";
																			temp.Values.Add(PolDBF);
																			PolDBF = new TPolDBF();
																			PolDBF.Hodnota = "1";
																			temp.Values.Add(PolDBF);
																			break;
																		// Character columns take their width from a later
																		// Precision attribute.
																		case (int)DataTypeEnum.adChar:
																		case (int)DataTypeEnum.adWChar:
																			temp.Typ = 'C';
																			temp.DesMist = 0;
																			break;
																		// Numeric columns take their width from Precision
																		// and their decimals from Size.
																		case (int)DataTypeEnum.adNumeric:
																			temp.Typ = 'N';
																			break;
																		// An unknown Type leaves Typ as a space, so the test
																		// below drops the column.
																		default:
																			break;
																	}
																	break;
																case "Precision":
																	if	(Type == (int)DataTypeEnum.adChar ||
																			Type == (int)DataTypeEnum.adWChar ||
																			Type == (int)DataTypeEnum.adNumeric)
																	{
																		temp.CelkMist = Convert.ToByte(TableDefNode.ChildNodes[k].Attributes[l].InnerText);
																	}
																	break;
																case "Size":
																	if	(Type == (int)DataTypeEnum.adNumeric)
																	{
																		temp.DesMist = Convert.ToByte(TableDefNode.ChildNodes[k].Attributes[l].InnerText);
																	}
																	break;
															}
														}

														if	(temp.Typ != ' ')
														{
															if	(TableDefNode.ChildNodes[k].ChildNodes.Count > 0)
															{
																XmlNode ColumnDefNode = TableDefNode.ChildNodes[k];

																for(int l = 0; l < ColumnDefNode.ChildNodes.Count; l++)
																{
																	if	(ColumnDefNode.ChildNodes[l].Name == "PositionDef")
																	{
																		if	(ColumnDefNode.ChildNodes[l].Attributes.Count > 0)
																		{
																			for(int m = 0; m < ColumnDefNode.ChildNodes[l].Attributes.Count; m++)
																			{
																				switch(ColumnDefNode.ChildNodes[l].Attributes[m].Name)
																				{
																					case "Left":
																						temp.PositionLeft = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																						break;
																					case "Top":
																						temp.PositionTop = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																						break;
																					case "Width":
																						temp.PositionWidth = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																						break;
																					case "Height":
																						temp.PositionHeight = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																						break;
																				}
																			}
																		}
																	}
																	else if(ColumnDefNode.ChildNodes[l].Name == "ValuesDef")
																	{
																		if	(ColumnDefNode.ChildNodes[l].ChildNodes.Count > 0)
																		{
																			// Sets the value-list limit whenever ValuesDef has
																			// children, even if none of them is a ValueDef.
																			temp.Omezeni = 1;
																			for(int m = 0; m < ColumnDefNode.ChildNodes[l].ChildNodes.Count; m++)
																			{
																				if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].Name == "ValueDef")
																				{
																					for(int n = 0; n < ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes.Count; n++)
																					{
																						// Only the first Value child of each ValueDef is
																						// used, because of the break.
																						if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Name == "Value")
																						{
																							TPolDBF PolDBF;
																							PolDBF = new TPolDBF();
																							PolDBF.Hodnota  = ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText;
																							temp.Values.Add(PolDBF);
																							break;
																						}
																					}
																				}
																			}
																		}
																	}
																	else if(ColumnDefNode.ChildNodes[l].Name == "IntervalsDef")
																	{
																		// Intervals apply only to N columns; decimals decide
																		// between the int and double bound fields.
																		if	(ColumnDefNode.ChildNodes[l].ChildNodes.Count > 0 && temp.Typ == 'N')
																		{
																			temp.Omezeni = 2;
																			for(int m = 0; m < ColumnDefNode.ChildNodes[l].ChildNodes.Count; m++)
																			{
																				if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].Name == "IntervalDef")
																				{
																					for(int n = 0; n < ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes.Count; n++)
																					{
																						if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Name == "LeftValue")
																						{
																							if	(temp.DesMist == 0)
																							{
																								// Convert.ToInt16 limits integer bounds to
																								// -32768..32767 and throws outside that range.
																								temp.Interval.LValueI = Convert.ToInt16(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																							}
																							else
																							{
																								temp.Interval.LValueD = Convert.ToDouble(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																							}
																						}
																						else if(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Name == "RightValue")
																						{
																							if	(temp.DesMist == 0)
																							{
																								temp.Interval.RValueI = Convert.ToInt16(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																							}
																							else
																							{
																								temp.Interval.RValueD = Convert.ToDouble(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
															mujShapeFile.PolDBFDefColl.Add(temp);
														}
													}
												}
												// Stop after the chosen template so later TableDef
												// elements are not examined.
												break;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Matches the existing columns against each template in order. ColumnDef i is compared
		/// with PolDBFDefColl[i] by name, type, width and decimals, and the first failing column
		/// stops that template. ok becomes true once any column passes, so the method returns after
		/// the first template whose first column matches, and that template's positions, values and
		/// intervals are copied into the matching columns.
		/// </summary>
		public static void CheckTableDef(string TableDefname, ShapeCollection.ShapeFileF mujShapeFile)
		{
			if(TableDefname == null)
				return;
			TableDefname = Path.GetDirectoryName(TableDefname);
			TableDefname += @"\TableDef.xml";
			bool ok = false;

			if(System.IO.File.Exists(TableDefname) == true)
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(TableDefname);				
				if	(doc.HasChildNodes)
				{
					XmlNode ProjectNode = doc.DocumentElement;
					if	(ProjectNode != null && ProjectNode.Name == "Project")
					{
						if	(ProjectNode.ChildNodes.Count > 0)
						{
							XmlNode ProjectDefNode = ProjectNode.FirstChild;
							if	(ProjectDefNode != null && ProjectDefNode.Name == "ProjectDef")
							{
								if	(ProjectDefNode.ChildNodes.Count > 0)
								{
									int i = 0;
									for(i = 0; i < ProjectDefNode.ChildNodes.Count; i++)
									{
										if	(ProjectDefNode.ChildNodes[i].Name == "TableDef")
										{
											if	(ProjectDefNode.ChildNodes[i].ChildNodes.Count > 0)
											{
												int j = -1;
												bool pos = false;

												XmlNode TableDefNode = ProjectDefNode.ChildNodes[i];

												for(int k = 0; k < TableDefNode.ChildNodes.Count; k++)
												{
													bool ok1 = true;

													if	(TableDefNode.ChildNodes[k].Name == "PositionDef")
													{
														for(int l = 0; l < TableDefNode.ChildNodes[k].Attributes.Count; l++)
														{
															if	(TableDefNode.ChildNodes[k].Attributes[l].Name == "Defined")
															{
																pos = true;
																break;
															}
														}
													}
													else if	(TableDefNode.ChildNodes[k].Name == "ColumnDef")
													{
														j++;
														// The inner test repeats the outer one and is always
														// true when reached.
														if	(j < mujShapeFile.PolDBFDefColl.Count)
														{
															if (j < mujShapeFile.PolDBFDefColl.Count &&
																j < mujShapeFile.PolDBFDefColl.Count)
															{
																int Type = 0;
																TPolDBFDef temp = mujShapeFile.PolDBFDefColl[j];

																for(int l = 0; l < TableDefNode.ChildNodes[k].Attributes.Count; l++)
																{
																	switch(TableDefNode.ChildNodes[k].Attributes[l].Name)
																	{
																		case "Name":
																			// Exact, case-sensitive comparison with the trimmed
																			// name read from the file.
																			ok1 = temp.Jmeno == TableDefNode.ChildNodes[k].Attributes[l].InnerText;
																			break;
																		case "Type":
																			// Type is checked only while ok1 is still true from
																			// the Name comparison.
																			if	(ok1)
																			{
																				Type = Convert.ToInt16(TableDefNode.ChildNodes[k].Attributes[l].InnerText);
																				switch (Type)
																				{
																					case (int)DataTypeEnum.adSmallInt:
																					case (int)DataTypeEnum.adInteger:
																					case (int)DataTypeEnum.adTinyInt:
																					case (int)DataTypeEnum.adUnsignedTinyInt:
																					case (int)DataTypeEnum.adUnsignedSmallInt:
																					case (int)DataTypeEnum.adUnsignedInt:
																						// Expects the same width 10 and no decimals that
																						// LoadTableDef assigns, so a table created from a
																						// template passes.
																						ok1 = temp.Typ == 'N';
																						if	(!ok1)
																							break;
																						ok1 = temp.CelkMist == 10;
																						if	(!ok1)
																							break;
																						ok1 = temp.DesMist == 0;
																						break;
																					case (int)DataTypeEnum.adBigInt:
																						ok1 = temp.Typ == 'N';
																						if	(!ok1)
																							break;
																						ok1 = temp.CelkMist == 20;
																						if	(!ok1)
																							break;
																						ok1 = temp.DesMist == 0;
																						break;
																					case (int)DataTypeEnum.adSingle:
																					case (int)DataTypeEnum.adDouble:
																						ok1 = temp.Typ == 'N';
																						if	(!ok1)
																							break;
																						ok1 = temp.CelkMist == 20;
																						if	(!ok1)
																							break;
																						ok1 = temp.DesMist == 8;
																						break;
																					case (int)DataTypeEnum.adBoolean:
																						ok1 = temp.Typ == 'B';
																						if	(!ok1)
																							break;
																						ok1 = temp.CelkMist == 1;
																						if	(!ok1)
																							break;
																						ok1 = temp.DesMist == 0;
																						if	(!ok1)
																							break;
																						// Boolean columns that pass get the "0" and "1"
																						// value list, as LoadTableDef gives them.
																						temp.Omezeni = 1;
																						TPolDBF PolDBF;
																						PolDBF = new TPolDBF();
																						PolDBF.Hodnota  = "0";
																						temp.Values.Add(PolDBF);
																						PolDBF = new TPolDBF();
																						PolDBF.Hodnota = "1";
																						temp.Values.Add(PolDBF);
																						break;
																					case (int)DataTypeEnum.adChar:
																					case (int)DataTypeEnum.adWChar:
																						ok1 = temp.Typ == 'C';
																						if	(!ok1)
																							break;
																						ok1 = temp.DesMist == 0;
																						break;
																					case (int)DataTypeEnum.adNumeric:
																						// For numeric columns only the type letter is
																						// compared; width and decimals are not.
																						ok1 = temp.Typ == 'N';
																						break;
																					default:
																						break;
																				}
																			}
																			break;
																	}
																}

																if	(!ok1)
																	break;

																ok = true;
																// Copies whether this template has a PositionDef
																// element with Defined; column positions below are
																// applied only when it does.
																mujShapeFile.PolDBFDefColl.PositionDef = pos;
																if	(TableDefNode.ChildNodes[k].ChildNodes.Count > 0)
																{
																	XmlNode ColumnDefNode = TableDefNode.ChildNodes[k];

																	for(int l = 0; l < ColumnDefNode.ChildNodes.Count; l++)
																	{
																		if	(pos == true &&ColumnDefNode.ChildNodes[l].Name == "PositionDef")
																		{
																			if	(ColumnDefNode.ChildNodes[l].Attributes.Count > 0)
																			{
																				for(int m = 0; m < ColumnDefNode.ChildNodes[l].Attributes.Count; m++)
																				{
																					switch(ColumnDefNode.ChildNodes[l].Attributes[m].Name)
																					{
																						case "Left":
																							temp.PositionLeft = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																							break;
																						case "Top":
																							temp.PositionTop = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																							break;
																						case "Width":
																							temp.PositionWidth = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																							break;
																						case "Height":
																							temp.PositionHeight = Convert.ToInt16(ColumnDefNode.ChildNodes[l].Attributes[m].InnerText);
																							break;
																					}
																				}
																			}
																		}
																		else if(ColumnDefNode.ChildNodes[l].Name == "ValuesDef")
																		{
																			if	(ColumnDefNode.ChildNodes[l].ChildNodes.Count > 0)
																			{
																				temp.Omezeni = 1;
																				for(int m = 0; m < ColumnDefNode.ChildNodes[l].ChildNodes.Count; m++)
																				{
																					if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].Name == "ValueDef")
																					{
																						for(int n = 0; n < ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes.Count; n++)
																						{
																							if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Name == "Value")
																							{
																								TPolDBF PolDBF;
																								PolDBF = new TPolDBF();
																								PolDBF.Hodnota  = ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText;
																								temp.Values.Add(PolDBF);
																								break;
																							}
																						}
																					}
																				}
																			}
																		}
																		else if(ColumnDefNode.ChildNodes[l].Name == "IntervalsDef")
																		{
																			if	(ColumnDefNode.ChildNodes[l].ChildNodes.Count > 0 && temp.Typ == 'N')
																			{
																				temp.Omezeni = 2;
																				for(int m = 0; m < ColumnDefNode.ChildNodes[l].ChildNodes.Count; m++)
																				{
																					if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].Name == "IntervalDef")
																					{
																						for(int n = 0; n < ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes.Count; n++)
																						{
																							if	(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Name == "LeftValue")
																							{
																								if	(temp.DesMist == 0)
																								{
																									temp.Interval.LValueI = Convert.ToInt16(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																								}
																								else
																								{
																									temp.Interval.LValueD = Convert.ToDouble(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																								}
																							}
																							else if(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Name == "RightValue")
																							{
																								if	(temp.DesMist == 0)
																								{
																									temp.Interval.RValueI = Convert.ToInt16(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																								}
																								else
																								{
																									temp.Interval.RValueD = Convert.ToDouble(ColumnDefNode.ChildNodes[l].ChildNodes[m].ChildNodes[n].Attributes["Value"].InnerText);
																								}
																							}
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
														else
														{
															// A template with more ColumnDef elements than
															// existing columns fails at the first extra one.
															ok1 = false;
														}
													}

													if	(!ok1)
														break;
												}

												// Returns once this template had at least one
												// passing column; otherwise the next TableDef is
												// tried.
												if	(ok)
													return;
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// FileInfo.CreateText creates or overwrites the file as UTF-8 and writes one fixed line
		/// describing the WGS 84 geographic system in decimal degrees.
		/// </summary>
		public static void CreateCSxml(string CSxml)
		{
			
			FileInfo fi = new FileInfo(CSxml);
			StreamWriter sw = fi.CreateText();
			sw.WriteLine(@"<COORDINATE_SYSTEM><GEOGCS><NAME>WGS 84</NAME><DATUM><NAME>WGS_1984</NAME><SPHEROID><NAME>WGS_1984</NAME><SEMIMAJORAXE>6378137</SEMIMAJORAXE><INVERSEFLATTERING>298.257223563</INVERSEFLATTERING></SPHEROID></DATUM><PRIMEM><NAME>Greenwich</NAME><LONGITUDE>0</LONGITUDE></PRIMEM><UNIT>Decimal Degree</UNIT></GEOGCS></COORDINATE_SYSTEM>");
			sw.Flush();
			sw.Close();
		}

		/// <summary>
		/// Creates or overwrites the file with one fixed line for a projected system on the Bessel
		/// spheroid, in metres.
		/// </summary>
		public static void CreateCSxmlMinusJTSK(string CSxml)
		{
			
			FileInfo fi = new FileInfo(CSxml);
			StreamWriter sw = fi.CreateText();
			sw.WriteLine(@"<COORDINATE_SYSTEM><PROJCS><NAME>Minus JTSK</NAME><PROJECTION><NAME>Minus JTSK</NAME></PROJECTION><GEOGCS><NAME>S JTSK, Geogr</NAME><DATUM><NAME>Krovak</NAME><SPHEROID><NAME>Bessel</NAME><SEMIMAJORAXE>6377397.155</SEMIMAJORAXE><INVERSEFLATTERING>299.1528128</INVERSEFLATTERING></SPHEROID></DATUM><PRIMEM><NAME>Greenwich</NAME><LONGITUDE>0</LONGITUDE></PRIMEM><UNIT>Decimal Degree</UNIT></GEOGCS><UNIT>Meter</UNIT></PROJCS></COORDINATE_SYSTEM>");
			sw.Flush();
			sw.Close();
		}

		public static void CreateCSxmlUTM(string CSxml, Grid Grid, string Zone)
		{
			FileInfo fi = new FileInfo(CSxml);
			StreamWriter sw = fi.CreateText();

			// Central meridian in degrees is (zone - 31) * 6 + 3. Zone "33" gives 15 degrees, or
			// about 0.261799387799149 radians; zone "1" gives -177. Non-numeric text throws
			// FormatException.
			int ZoneInt = Convert.ToInt32(Zone.Trim());
			ZoneInt = ((ZoneInt - 31) * 6) + 3;
			double Rad = (ZoneInt / 180.0d)*Math.PI;
			// An en-US format with 15 decimals, a '.' separator and no group separator gives the
			// same text on any machine culture, for example "0.261799387799149".
			System.Globalization.NumberFormatInfo provider = new System.Globalization.CultureInfo("en-US", false).NumberFormat;
			provider.NumberDecimalDigits = 15;
			provider.NumberDecimalSeparator = ".";
			provider.NumberGroupSeparator = "";
			string RadStr = Rad.ToString("N", provider);

			// North zones use a false northing of 0. Every other grid value gets 10000000 and an
			// "S" after the zone in the name. Zone is inserted untrimmed.
			if(Grid == Grid.UTM_NORTH)
			{
				sw.WriteLine(@"<COORDINATE_SYSTEM><PROJCS><NAME>UTM " + Zone + @" WGS 84</NAME><PROJECTION><NAME>UTM</NAME><PARAMETER><central_meridian>" + RadStr + @"</central_meridian><latitude_of_origin>0</latitude_of_origin><false_easting>500000</false_easting><false_northing>0</false_northing><scale_factor>0.9996</scale_factor></PARAMETER></PROJECTION><GEOGCS><NAME>WGS 84</NAME><DATUM><NAME>WGS_1984</NAME><SPHEROID><NAME>WGS_1984</NAME><SEMIMAJORAXE>6378137</SEMIMAJORAXE><INVERSEFLATTERING>298.257223563</INVERSEFLATTERING></SPHEROID></DATUM><PRIMEM><NAME>Greenwich</NAME><LONGITUDE>0</LONGITUDE></PRIMEM><UNIT>Decimal Degree</UNIT></GEOGCS><UNIT>Meter</UNIT></PROJCS></COORDINATE_SYSTEM>");
			}
			else
			{
				sw.WriteLine(@"<COORDINATE_SYSTEM><PROJCS><NAME>UTM " + Zone + @"S WGS 84</NAME><PROJECTION><NAME>UTM</NAME><PARAMETER><central_meridian>" + RadStr + @"</central_meridian><latitude_of_origin>0</latitude_of_origin><false_easting>500000</false_easting><false_northing>10000000</false_northing><scale_factor>0.9996</scale_factor></PARAMETER></PROJECTION><GEOGCS><NAME>WGS 84</NAME><DATUM><NAME>WGS_1984</NAME><SPHEROID><NAME>WGS_1984</NAME><SEMIMAJORAXE>6378137</SEMIMAJORAXE><INVERSEFLATTERING>298.257223563</INVERSEFLATTERING></SPHEROID></DATUM><PRIMEM><NAME>Greenwich</NAME><LONGITUDE>0</LONGITUDE></PRIMEM><UNIT>Decimal Degree</UNIT></GEOGCS><UNIT>Meter</UNIT></PROJCS></COORDINATE_SYSTEM>");
			}
			sw.Flush();
			sw.Close();
		}

		/// <summary>
		/// Stores TemplateIndex and appends columns to PolDBFDefColl. Index 0 adds ID N(4,0). Index
		/// 1 adds ID plus geometry columns: AREA and PERIMETER for polygons; Y, X, Z (point Z only)
		/// and FIXTYPE for points; only ID for other shape types. Index 2 adds the same plus
		/// COMMENT C(20). Indexes above 2 load TableDef template TemplateID - 3; negative indexes
		/// add nothing.
		/// </summary>
		public static void CreateDBByTemplate(string TableDefname, int TemplateIndex, ShapeCollection.ShapeFileF mujShapeFile)
		{

			mujShapeFile.TemplateID = TemplateIndex;
			if(mujShapeFile.TemplateID == 0)
			{
				TPolDBFDef Def = new TPolDBFDef();
				Def.Jmeno = "ID";
				Def.Typ = Convert.ToChar("N");
				Def.CelkMist = 4;
				Def.DesMist = 0;
				mujShapeFile.PolDBFDefColl.Add(Def);
			}
			else if(mujShapeFile.TemplateID == 1)
			{
				TPolDBFDef Def = new TPolDBFDef();
				Def.Jmeno = "ID";
				Def.Typ = Convert.ToChar("N");
				Def.CelkMist = 4;
				Def.DesMist = 0;
				mujShapeFile.PolDBFDefColl.Add(Def);

				if	(mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POLYGON ||
					mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POLYGON_Z)
				{
					Def = new TPolDBFDef();
					Def.Jmeno = "AREA";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 8;
					Def.DesMist = 2;
					mujShapeFile.PolDBFDefColl.Add(Def);

					Def = new TPolDBFDef();
					Def.Jmeno = "PERIMETER";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 10;
					Def.DesMist = 3;
					mujShapeFile.PolDBFDefColl.Add(Def);
				}
				else if(mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POINT ||
					mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POINT_Z)
				{
					Def = new TPolDBFDef();
					Def.Jmeno = "Y";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 14;
					Def.DesMist = 3;
					mujShapeFile.PolDBFDefColl.Add(Def);

					Def = new TPolDBFDef();
					Def.Jmeno = "X";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 14;
					Def.DesMist = 3;
					mujShapeFile.PolDBFDefColl.Add(Def);

					if	(mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POINT_Z)
					{
						Def = new TPolDBFDef();
						Def.Jmeno = "Z";
						Def.Typ = Convert.ToChar("N");
						Def.CelkMist = 8;
						Def.DesMist = 3;
						mujShapeFile.PolDBFDefColl.Add(Def);
					}

					Def = new TPolDBFDef();
					Def.Jmeno = "FIXTYPE";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 5;
					Def.DesMist = 0;
					mujShapeFile.PolDBFDefColl.Add(Def);
				}
			}
			if(mujShapeFile.TemplateID == 2)
			{
				TPolDBFDef Def = new TPolDBFDef();
				Def.Jmeno = "ID";
				Def.Typ = Convert.ToChar("N");
				Def.CelkMist = 4;
				Def.DesMist = 0;
				mujShapeFile.PolDBFDefColl.Add(Def);

				if	(mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POLYGON ||
					mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POLYGON_Z)
				{
					Def = new TPolDBFDef();
					Def.Jmeno = "AREA";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 8;
					Def.DesMist = 2;
					mujShapeFile.PolDBFDefColl.Add(Def);

					Def = new TPolDBFDef();
					Def.Jmeno = "PERIMETER";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 10;
					Def.DesMist = 3;
					mujShapeFile.PolDBFDefColl.Add(Def);
				}
				else if(mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POINT ||
					mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POINT_Z)
				{
					Def = new TPolDBFDef();
					Def.Jmeno = "Y";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 14;
					Def.DesMist = 3;
					mujShapeFile.PolDBFDefColl.Add(Def);

					Def = new TPolDBFDef();
					Def.Jmeno = "X";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 14;
					Def.DesMist = 3;
					mujShapeFile.PolDBFDefColl.Add(Def);

					if	(mujShapeFile.shapeFileType == ShapeFileType.SHAPE_TYPE_POINT_Z)
					{
						Def = new TPolDBFDef();
						Def.Jmeno = "Z";
						Def.Typ = Convert.ToChar("N");
						Def.CelkMist = 8;
						Def.DesMist = 3;
						mujShapeFile.PolDBFDefColl.Add(Def);
					}

					Def = new TPolDBFDef();
					Def.Jmeno = "FIXTYPE";
					Def.Typ = Convert.ToChar("N");
					Def.CelkMist = 5;
					Def.DesMist = 0;
					mujShapeFile.PolDBFDefColl.Add(Def);
				}

				Def = new TPolDBFDef();
				Def.Jmeno = "COMMENT";
				Def.Typ = Convert.ToChar("C");
				Def.CelkMist = 20;
				Def.DesMist = 0;
				mujShapeFile.PolDBFDefColl.Add(Def);
			}
			else if	(mujShapeFile.TemplateID > 2)
			{
				// The first XML template is index 3, because 0 to 2 are the built-in sets, so
				// TemplateID 4 loads the second counted TableDef.
				LoadTableDef(TableDefname, mujShapeFile.TemplateID-3, mujShapeFile);
			}
		}
	}
}
