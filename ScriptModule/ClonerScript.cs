/*
 * Finds, validates, loads, saves and runs XML scripts made of file and registry tasks.
 * RetrieveScripts scans a directory, keeps the files that pass both ScriptChecker checks and
 * remembers the directory, so later LoadScript and SaveScript calls can resolve bare file names
 * against it. LoadScript reads tasks with a ScriptReader, and SaveScript writes FTask and RTask
 * entries with a ScriptWriter. ExecuteTask sends each task, by type and command, to the file or
 * registry controller. Non-blank status and error text is printed and also queued as a log message
 * on the reporting queue.
 */
using System;
using System.IO;
using System.Collections;

using FileTransfer;
using RegistryInterface;
using ReportingRecvQueue;
using ReportingMessageRef;
namespace ScriptModule
{
	/** <summary>
	 * ClonerScript decompiles ,and executes Script tasks as a command.
	 * </summary>
	 */
	public class ClonerScript
	{
		private ScriptWrapper wrapper;			

		private ScriptReader sr;			

		/// <summary>
		/// A single checker is shared by PreCheckScript and CheckScript and is reopened on each
		/// file, while the reader, writer and wrapper are created anew on each call.
		/// </summary>
		private ScriptChecker sc;				
			
		private ScriptWriter sw;				

		/// <summary>
		/// Set only by a RetrieveScripts call that finds at least one XML file; it stays empty
		/// until then.
		/// </summary>
		private string _Scriptdir;				

		private string errMessage;				

		private FileController _ft;				

		private RegistryController _rt;			
 
		private BlockingQueue ReportingRecvQ;	

		public ClonerScript(FileController ft, RegistryController rt, BlockingQueue RQueue)
		{
			sr=null;
			wrapper=null;
			_ft=ft;
			_rt=rt;

			sc=new ScriptChecker();
			errMessage="";
			_Scriptdir="";
			ReportingRecvQ=RQueue;
		}

		/** <summary>
		 * RetrieveScripts return all the valid script file from the specified directory
		 * </summary>
		 * 
		 */
		public ArrayList RetrieveScripts(string ScriptDir)
		{
			try
			{
				string[] scriptlist=Directory.GetFiles(ScriptDir,"*.xml");

				// Returning here leaves _Scriptdir unchanged, so an empty directory does not
				// become the base for bare names.
				if(scriptlist.Length==0)
				{
					ErrorHdlr("No Script files found in "+ScriptDir);
					return new ArrayList();
				}

				ArrayList validscriptlist=new ArrayList();

				// && short-circuits, so the full check runs only after the precheck passes; kept
				// entries are stored as full paths.
				for(int i=0;i<scriptlist.Length;i++)
					if(this.PreCheckScript(scriptlist[i]) && this.CheckScript(scriptlist[i]))
						validscriptlist.Add(Path.GetFullPath(scriptlist[i]));
					else
						ErrorHdlr(scriptlist[i]+" File is not a Valid Script File.");

				_Scriptdir=ScriptDir;

				StatusHdlr("All Valid Scripts retrived from: "+ScriptDir);

				return validscriptlist;
			}
			catch(Exception e)
			{
				// Any exception, such as a missing directory, is reported and yields an empty list.
				ErrorHdlr(e.Message);
				return new ArrayList();
			}
		}

		/** <summary>
		 * LoadScript decompiles a filename into a list of command.
		 * </summary>
		 */
		public ArrayList LoadScript(string filename)
		{
			// The wrapper gets the name minus its last three characters, e.g. "job.xml" (7 chars)
			// gives "job."; a name shorter than three characters throws
			// ArgumentOutOfRangeException.
			wrapper=new ScriptWrapper(filename.Substring(0,filename.Length-3));
			sr=new ScriptReader();

			// A name with no path separator is resolved against the directory from the last successful
			// RetrieveScripts call. If that call never ran, the path becomes "\\" plus the name.
			int slashindex=filename.LastIndexOfAny(new char[]{'\\','/'});

			if(slashindex==-1)
				filename=_Scriptdir+"\\"+filename;

			// The opened file is checked again before reading; any failure returns an empty list,
			// which callers cannot tell apart from an empty script.
			if(sr.OpenFile(filename))
			{
				if(this.CheckScript(filename))
				{
					StatusHdlr("Script "+filename+" loaded!");
					return sr.ReadXML(wrapper);
				}
				else
					ErrorHdlr(sc.getErrorMessage());
			}
			else
				ErrorHdlr(sr.getErrorMessage());
				
			return new ArrayList();
		}

		/** <summary>
		 * SaveScript encodes a scriptinfo into a script file named filename.
		 * </summary>
		 */
		public bool SaveScript(string filename,ArrayList ScriptInfo)
		{
			if(ScriptInfo==null || ScriptInfo.Count==0)
			{
				ErrorHdlr("Can not save empty script operation to a file "+filename);
				return false;
			}

			if(filename==null ||filename=="")
			{
				ErrorHdlr("The file name is not legal.");
				return false;
			}

			// Bare names are resolved against the remembered script directory, as in LoadScript.
			int index=filename.LastIndexOfAny(new char[]{'\\','/'});

			sw=new ScriptWriter();
			if(index==-1)
				filename=this._Scriptdir+"\\"+filename;

			// Null entries and tasks of other types are skipped; an element that is not an ITask
			// throws InvalidCastException in the foreach cast.
			foreach(ITask task in ScriptInfo)
			{
				if(task!=null && task.getType().Equals("File"))
				{
					FTask ftask=(FTask)task;
					if(!sw.AddFileOper(ftask.getRIP(), ftask.getLIP(), ftask.getSDir(), ftask.getDDir(), ftask.getCommand(), ftask.getFile()))
					{
						ErrorHdlr(sw.getErrorMessage());
						// The first task the writer rejects aborts the save before any file is
						// opened.
						return false;
					}
				}
				
				if(task!=null && task.getType().Equals("Reg"))
				{
					RTask rtask=(RTask)task;
					if(!sw.AddRegOper(rtask.getRIP() , rtask.getLIP(), rtask.getSKey(), rtask.getRegFile(), rtask.getCommand(), rtask.getValues()))
					{
						ErrorHdlr(sw.getErrorMessage());
						return false;
					}
				}
			}

			if(sw.OpenFile(filename))
			{
				sw.WriteToFile();
				StatusHdlr("Script Saved:"+filename);
				return true;
			}
			else
			{
				ErrorHdlr("Cannot Open Script File :"+filename);
				return false;
			}
		}

		/** <summary>
		 * Execute a task(ITask type)
		 * </summary>
		 */
		public void ExecuteTask(ITask task)
		{			
			//File Task
			if(task.getType().Equals("File"))
			{
				Console.Write("\nExecuting File Task:");

				FTask ftask=(FTask)task;

				// Commands that match none of the four names do nothing except get printed below.
				if(ftask.getCommand().Equals("LCopyR"))
				{
					_ft.copyFiles("remote",ftask.getSDir(),ftask.getDDir(),ftask.getLIP(),ftask.getRIP(),ftask.getFile());
					StatusHdlr("LCopyR File Task Successfully Queued");
				}
				else if(ftask.getCommand().Equals("LMatchR"))
				{
					_ft.matchFiles("remote",ftask.getSDir(),ftask.getDDir(),ftask.getLIP(),ftask.getRIP(),ftask.getFile());
					StatusHdlr("LMatchR File Task Successfully Queued");
				}
				else if(ftask.getCommand().Equals("RCopyL"))
				{
					// For remote-to-local commands, "local" is passed and the destination and
					// source directories swap places in the argument list.
					_ft.copyFiles("local",ftask.getDDir(),ftask.getSDir(),ftask.getLIP(),ftask.getRIP(),ftask.getFile());
					StatusHdlr("RCopyL File Task Successfully Queued");
				}
				else if(ftask.getCommand().Equals("RMatchL"))
				{
					_ft.matchFiles("local",ftask.getDDir(),ftask.getSDir(),ftask.getLIP(),ftask.getRIP(),ftask.getFile());
					StatusHdlr("RMatchL File Task Successfully Queued");
				}

				Console.Write(ftask.getCommand());
				return;
			}

			//Registry Task
			if(task.getType().Equals("Reg"))
			{
				Console.Write("\n Executing Registry Task:");

				RTask rtask=(RTask)task;

				// This one object is passed by ref to every match call made for this task.
				P2PCS.RepRegKeyObject rcp=new P2PCS.RepRegKeyObject();

				if(rtask.getCommand().Equals("LCopyR"))
				{
					// Each value has the form name=x:remote, e.g. "Run=C:Alias" gives name "Run"
					// and remotename "Alias"; a value without '=' or ':' throws
					// IndexOutOfRangeException.
					foreach(string value in rtask.getValues())
					{
						string name=value.Split('=')[0];
						string path=value.Split('=')[1];
						string remotename=path.Split(':')[1];

						_rt.match(rtask.getSKey()+"\\"+name,remotename,rtask.getRIP(), ref rcp);
					}
					StatusHdlr("LCopyR Registry Task Successfully Queued");
				}

				// The commands are tested with separate ifs, but each string equals at most one of
				// them, so only one branch runs.
				if(rtask.getCommand().Equals("LMatchR"))
				{
					if(!rtask.getRegFile().Equals(""))
					{
						P2PCS.RepRegKeyObject rcp2=new P2PCS.RepRegKeyObject();
						// The .reg file name is resolved inside ~REG under the current directory.
						// The working directory is saved here and restored after match, as in
						// the RMatchL branch.
						string currentdir=Directory.GetCurrentDirectory();
						Directory.SetCurrentDirectory(".\\~REG");
						_rt.match(rtask.getRegFile(),rtask.getRIP(),ref rcp2);
						Directory.SetCurrentDirectory(currentdir);
						StatusHdlr("LMatchR Registry Task (with .reg File) Successfully Queued");
						return;
					}
					else
					{
						// With no .reg file, the whole key named by SKey is matched rather than
						// single values.
						RegKeyObject key=new RegKeyObject();
						key.keyName=rtask.getSKey();

						_rt.match(key,rtask.getRIP(), ref rcp);

						StatusHdlr("LMatchR Registry Task Successfully Queued");
					}
				}
			
				if(rtask.getCommand().Equals("RCopyL"))
				{
					foreach(string value in rtask.getValues())
					{
						string name=value.Split('=')[0];
						string path=value.Split('=')[1];
						string remotename=path.Split(':')[1];

						_rt.match(rtask.getSKey()+"\\"+name,remotename,rtask.getLIP(), ref rcp);
					}

					StatusHdlr("RCopyL Registry Task Successfully Queued");
				}

				if(rtask.getCommand().Equals("RMatchL"))
				{
					if(!rtask.getRegFile().Equals(""))
					{
						string currentdir=Directory.GetCurrentDirectory();

						P2PCS.RepRegKeyObject rcp2=new P2PCS.RepRegKeyObject();

						// The .reg name is passed as given, without the switch into ~REG that
						// LMatchR makes.
						_rt.matchL(rtask.getRegFile(),rtask.getRIP());

						Directory.SetCurrentDirectory(currentdir);

						StatusHdlr("RMatchL Registry Task (with .reg File) Successfully Queued");
						return;
					}
					else
					{
						// The local key is deleted first, and its values are re-created only when
						// delete reports success; on failure nothing is queued and no status is
						// sent.
						if(_rt.delete(rtask.getSKey()))
						{
							foreach(string value in rtask.getValues())
							{
								string name=value.Split('=')[0];
								string path=value.Split('=')[1];
								string remotename=path.Split(':')[1];
								
								_rt.matchR(rtask.getSKey()+"\\"+name,remotename,rtask.getLIP(), ref rcp);
							}

							StatusHdlr("RMatchL Registry Task Successfully Queued");
						}
					}
				}
				
				// The .reg branches return early, so the command is printed only for the other
				// registry paths.
				Console.Write(rtask.getCommand());
			}
		}


		/** <summary>
		 * private functions: PrecheckScript(),CheckScript()
		 * </summary>
		 */
		private bool PreCheckScript(string filename)
		{
			// A file that cannot be opened returns false without a report; only the checker's
			// rejection message is reported.
			if(sc.OpenFile(filename))
			{
				if(sc.PreCheck(filename))
				{
					return true;
				}
				else
					ErrorHdlr(sc.getErrorMessage());
			}

			return false;
		}

		private bool CheckScript(string filename)
		{
			if(sc.OpenFile(filename))
			{
				// Unlike PreCheck, check takes no file name and works on the file opened just
				// before.
				if(sc.check())
					return true;
				else
					ErrorHdlr(sc.getErrorMessage());
			}

			return false;
		}

		private void StatusHdlr(string status)
		{
			// Null, empty and single-space messages are dropped, which keeps blank error text from
			// the checker or reader off the console and the queue.
			if(!(status==null || status.Equals("") || status.Equals(" ")))
			{
				Console.WriteLine("STATUS:{0}",status);
				ReportingMessageRef.ReportingMessage msg=new ReportingMessage();
				msg.setMsgFrom((int)UISENDERS.Script);
				msg.setMsgType((int)MessageType.eLOG);
				msg.setMsg(status);
				this.ReportingRecvQ.enQ(msg);
			}
		}

		private void ErrorHdlr(string errormsg)
		{
			if(!(errormsg==null || errormsg.Equals("") || errormsg.Equals(" ")))
			{
				Console.WriteLine("ERROR:{0}",errormsg);
				ReportingMessageRef.ReportingMessage msg=new ReportingMessage();
				msg.setMsgFrom((int)UISENDERS.Script);
				// Errors are queued with the same eLOG type and sender as status messages, so only
				// the console prefix tells them apart.
				msg.setMsgType((int)MessageType.eLOG);
				msg.setMsg(errormsg);
				this.ReportingRecvQ.enQ(msg);
			}
		}
	}
}
