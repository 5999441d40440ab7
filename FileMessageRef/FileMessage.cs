/*
 * Holds the fields of one file-transfer message as mutable private state, read and written through
 * paired get and set methods. The constructor fills every string with an empty value and every int
 * with -1. Two dump methods print the same fields in the same order, one to a caller-supplied
 * writer and one to the console. No call order is required.
 */
using System;

namespace FileMessageRef
{
	using System.IO;

	public class FileMessage
	{
	  /// <summary>
	  /// FileData holds the file content as a string, so binary content must already be converted
	  /// to text before it is stored here.
	  /// </summary>
	  private string SourceIp, DestIp, Type, FileName, SourceDir, DestDir, Time, FileData;
	  private int Operation_No, FileCount, Send, ChunkCount;
	  private string OperationType, ObjType,Status,Error;

	  /// <summary>
	  /// Starting strings at empty rather than null lets the dump methods concatenate and take
	  /// FileData.Length on a fresh instance without a null check.
	  /// </summary>
	  public FileMessage()
	  {
		SourceIp = "";
		DestIp = "";
		Operation_No = -1;
		Type = "";
		FileName = "";
		SourceDir = "";
		DestDir = "";
		Time = "";
		FileData = "";
		FileCount = -1;
		Send = -1;
		OperationType = "";
		ObjType = "";
		Status = "";
		Error = "";
		ChunkCount = -1;
	  }
	  
	  /// <summary>
	  /// GETTERS
	  /// </summary>
	  public string getSourceIp()
	  {
		return SourceIp;
	  }

	  public string getDestIp()
	  {
		return DestIp;
	  }

	  public int getOperation_No()
	  {
		return Operation_No;
	  }

	  public string getType()
	  {
		return Type;
	  }

	  public string getFileName()
	  {
		return FileName;
	  }

	  public string getSourceDir()
	  {
		return SourceDir;
	  }

	  public string getDestDir()
	  {
		return DestDir;
	  }

	  public string getTime()
	  {
		return Time;
	  }

	  public string getFileData()
	  {
		return FileData;
	  }

	  public int getFileCount()
	  {
		return FileCount;
	  }
	  
	  public int getChunkCount()
	  {
		return ChunkCount;
	  }

	  /// <summary>
	  /// The Send field is exposed under the name SendFlag in both its getter and setter.
	  /// </summary>
	  public int getSendFlag()
	  {
		return Send;
	  }

	  public string getOperationType()
	  {
		return OperationType;
	  }

	  public string getObjType()
	  {
		return ObjType;
	  }

	  public string getStatus()
	  {
		return Status;
	  }

	  public string getError()
	  {
		return Error;
	  }

	  /// <summary>
	  /// SETTERS
	  /// </summary>

	  public void setSourceIp(string SrcIp)
	  {
		SourceIp = SrcIp;
	  }

	  public void setDestIp(string DstIp)
	  {
		DestIp = DstIp;
	  }

	  public void setOperation_No(int Num)
	  {
		Operation_No = Num;
	  }

	  public void setType(string Typ)
	  {
		Type = Typ;
	  }

	  public void setFileName(string FName)
	  {
		FileName = FName;
	  }

	  public void setSourceDir(string SrcDir)
	  {
		SourceDir = SrcDir;
	  }

	  public void setDestDir(string DstDir)
	  {
		DestDir = DstDir;
	  }

	  public void setTime(string Tm)
	  {
		Time = Tm;
	  }

	  /// <summary>
	  /// Any value is stored as given, including null; a null here makes the console dump throw
	  /// when it reads FileData.Length.
	  /// </summary>
	  public void setFileData(string FData)
	  {
		FileData = FData;
	  }

	  public void setFileCount(int Cnt)
	  {
		FileCount = Cnt;
	  }
	  
	  public void setChunkCount(int Cnt)
	  {
		ChunkCount = Cnt;
	  }

	  public void setSendFlag(int Flag)
	  {
		Send = Flag;
	  }

	  public void setOperationType(string OperType)
	  {
		OperationType = OperType;
	  }

	  public void setObjType(string ObType)
	  {
		ObjType = ObType;
	  }

	  public void setStatus(string St)
	  {
		Status = St;
	  }

	  public void setError(string Err)
	  {
		Error = Err;
	  }

	  /// <summary>
	  /// Writes the full FileData text; the method neither flushes nor closes the writer, so the
	  /// caller owns both. ChunkCount is not written.
	  /// </summary>
	  public void displayFileMessage(StreamWriter Writer)
	  {
		Writer.WriteLine("Displaying Contents of FileMessage: ");
		Writer.WriteLine("Source Ip: " + SourceIp);
		Writer.WriteLine("Dest Ip: " + DestIp);
		Writer.WriteLine("Operation_no: " + Operation_No);
		Writer.WriteLine("Type: " + Type);
		Writer.WriteLine("FileName: " + FileName);
		Writer.WriteLine("Source Dir: " + SourceDir);
		Writer.WriteLine("Dest Dir: " + DestDir);
		Writer.WriteLine("Time: " + Time);
		Writer.WriteLine("Data: " + FileData);
		Writer.WriteLine("FileCount: " + FileCount);
		Writer.WriteLine("SendFlag: " + Send);
		Writer.WriteLine("Operation Type: " + OperationType);
		Writer.WriteLine("Object Type: " + ObjType);
		Writer.WriteLine("Status: " + Status);
		Writer.WriteLine("Error: " + Error);
		// WriteLine of a newline ends the record with two line breaks, which leaves a blank line
		// between consecutive dumps.
		Writer.WriteLine("\n");
	  }
	  
	  /// <summary>
	  /// Unlike the writer version, this prints only the length of FileData, so a large payload
	  /// does not flood the console. ChunkCount is also left out here.
	  /// </summary>
	  public void displayFileMessage()
	  {
		Console.WriteLine("Displaying Contents of FileMessage: ");
		Console.WriteLine("Source Ip: " + SourceIp);
		Console.WriteLine("Dest Ip: " + DestIp);
		Console.WriteLine("Operation_no: " + Operation_No);
		Console.WriteLine("Type: " + Type);
		Console.WriteLine("FileName: " + FileName);
		Console.WriteLine("Source Dir: " + SourceDir);
		Console.WriteLine("Dest Dir: " + DestDir);
		Console.WriteLine("Time: " + Time);
		Console.WriteLine("Data: " + FileData.Length);
		Console.WriteLine("FileCount: " + FileCount);
		Console.WriteLine("SendFlag: " + Send);
		Console.WriteLine("Operation Type: " + OperationType);
		Console.WriteLine("Object Type: " + ObjType);
		Console.WriteLine("Status: " + Status);
		Console.WriteLine("Error: " + Error);
		Console.WriteLine("\n");
	  }
	} // FileMessage

} // END OF NAMESPACE
