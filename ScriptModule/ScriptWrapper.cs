/*
 * Groups file and registry tasks under a script name. Each add method wraps its arguments in an
 * FTask or RTask and appends it to one list in call order. Callers read the list back, check
 * getType, and cast to reach each kind's own getters.
 */
using System.Collections;
namespace ScriptModule
{
public interface ITask
{
	string getRIP();
	string getLIP();
	string getCommand();
	string getType();
}
public class FTask : ITask
{
	private string RIP = "";
	private string LIP = "";
	private string SDir = "";
	private string DDir = "";
	private string Cmd = "";
	/// <summary>
	/// Holds the caller's array itself, so later edits to it show through getFile.
	/// </summary>
	private string[] FNames = null;
	
	public FTask(string localIP, string remoteIP, string sDir, string dDir, string Command, string[] files)
	{
		LIP = localIP;
		RIP = remoteIP;
		SDir = sDir;
		DDir = dDir;
		Cmd = Command;
		FNames = files;
	}

	/// <summary>
	/// Callers can test for this tag before casting an ITask to FTask.
	/// </summary>
	public string getType()
	{
		return "File";
	}
	public string getCommand()
	{
		return Cmd;
	}
	public string getLIP()
	{
		return LIP;
	}
	public string getRIP()
	{
		return RIP;
	}
	public string[] getFile()
	{
		return FNames;
	}
	public string getSDir()
	{
		return SDir;
	}
	public string getDDir()
	{
		return DDir;
	}
}
public class RTask:ITask
{
	private string RIP = "";
	private string LIP = "";
	private string SKey = "";
	private string Cmd = "";
	private string[] Values = null;
	private string RegFile = "";

	public RTask(string localIP, string remoteIP, string sKey, string regFile, string Command, string[] values)
	{
		LIP = localIP;
		RIP = remoteIP;
		SKey = sKey;
		RegFile = regFile;
		Cmd = Command;
		Values = values;
	}
	public string getType()
	{
		// Callers can test for this tag before casting an ITask to RTask.
		return "Reg";
	}
	public string getRIP()
	{	
		return RIP;
	}
	public string getLIP()
	{
		return LIP;
	}
	public string getCommand()
	{
		return Cmd;
	}
	public string getSKey()
	{
		return SKey;
	}	
	public string getRegFile()
	{
		return RegFile;
	}
	public string[] getValues()
	{
		return Values;
	}
}
public class ScriptWrapper
{
	/// <summary>
	/// Untyped list of ITask entries, so readers must cast each item.
	/// </summary>
	private ArrayList Tasks = null;
	private string ScriptName = "";
	public ScriptWrapper(string scriptName)
	{
		Tasks = new ArrayList();
		ScriptName = scriptName;
	}
	public void addRegOper(string localIP,string remoteIP,string sKey, string regFile, string Command, string[] values)
	{
		ITask t = new RTask(localIP,remoteIP,sKey,regFile,Command,values);
		Tasks.Add(t);
	}
	public void addFileOper(string localIP, string remoteIP, string sDir, string dDir, string Command,string[] files)
	{
		ITask t = new FTask(localIP,remoteIP,sDir,dDir,Command,files);
		Tasks.Add(t);
	}
	public string getScriptName()
	{
		return ScriptName;
	}
	/// <summary>
	/// Returns the live list rather than a copy, so changes made through it alter this wrapper's
	/// tasks.
	/// </summary>
	public ArrayList getTaskList()
	{
		return Tasks;
	}
}
}
