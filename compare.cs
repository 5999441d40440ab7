/*
 * Builds plain-text reports of what a sync from a source to a destination would change, for files
 * and for registry entries. For files, names are matched case-insensitively: a matched source copy
 * that is older is listed as overwriting, a source-only name is listed as new, and under "MATCH" a
 * destination-only name is listed for deletion. For registry values, entries whose name and type
 * match but whose value differs are listed, and under "MATCHKEY" so are destination-only names.
 * The class holds no state, and each call works only on its arguments.
 */
using System.Collections;
using ReportingMessageRef;
using RegistryInterface;


namespace P2PCS
{
	public class compare
	{
		public compare()
		{
		}


		
		

		/// <summary>
		/// Both lists are cast to File_Info while being walked. SourceTime and DestTime are each
		/// side's reference clock for the age comparison in NewFileOverwriting.
		/// </summary>
		public string getComparisonInfoFile(ArrayList SourceFileInfo,ArrayList DestFileInfo,System.DateTime SourceTime,System.DateTime DestTime,string command)
		{
												
			ArrayList overwritten= new ArrayList();
			ArrayList deleted = new ArrayList();
			ArrayList createnew = new ArrayList();
								
			checkOverwriteAndcreate(SourceFileInfo,DestFileInfo,SourceTime,DestTime,overwritten,createnew);
			
			// The comparison is exact and case-sensitive, so any other command leaves the deletion
			// section empty.
			if(command=="MATCH")
				checkDelete(SourceFileInfo,DestFileInfo,SourceTime,DestTime,deleted);

			string compareInfo = "Comparison Report\r\n=================\r\n";
			
			compareInfo = compareInfo + "Following files will be deleted\r\n\r\n";
			foreach(string s in deleted)
				compareInfo = compareInfo + s + ", ";

			// This strips the separator after the last name. With an empty list the text ends in a
			// line break, so nothing is trimmed.
			compareInfo =  compareInfo.TrimEnd(new char[]{',',' '});

			compareInfo = compareInfo + "\r\n\r\nFollowing files will be overwritten by older files\r\n";
			foreach(string s in overwritten)
				compareInfo = compareInfo + s+", ";

			compareInfo =  compareInfo.TrimEnd(new char[]{',',' '});


			compareInfo = compareInfo +  "\r\n\r\nFollowing New files will be created \r\n";
			foreach(string s in createnew)
				compareInfo = compareInfo + s+", ";

			compareInfo =  compareInfo.TrimEnd(new char[]{',',' '});

			return compareInfo;
		}

		private void checkOverwriteAndcreate(ArrayList SourceFileInfo,ArrayList DestFileInfo,System.DateTime SourceTime,System.DateTime DestTime,ArrayList overwritten,ArrayList createnew)
		{

			File_Info sourcefileInfo;
			bool bnew = false;
			string name;
			foreach(File_Info f in SourceFileInfo)
			{
				sourcefileInfo =  f;
				bnew = false;
				name = sourcefileInfo.getName();
				
				foreach(File_Info destfileInfo in DestFileInfo)
				{
					// bnew is set on any name match, even when the copy does not overwrite. Such a
					// file therefore ends up in neither list.
					if(name.ToLower()== destfileInfo.getName().ToLower())			
					{
						bnew = true;
					
						// The break runs only after a listing, so duplicate destination names
						// can't add the same source name twice.
						if(NewFileOverwriting(sourcefileInfo,destfileInfo,SourceTime,DestTime))
						{
							overwritten.Add(name);
							//add to overwrite list
							break;
						}
					}

				}

				if(!bnew)
				{
					createnew.Add(name);
					//add to create list
				}
			}
			
			
			

		}

		private void checkDelete(ArrayList SourceFileInfo,ArrayList DestFileInfo,System.DateTime SourceTime,System.DateTime DestTime,ArrayList deleted)
		{

			
			File_Info destfileInfo;
			bool found = false;
			string name;
			foreach(File_Info f in DestFileInfo)
			{
				destfileInfo =  f;
				found = false;
				name = destfileInfo.getName();
				
				// The search stops at the first source name equal to this one, ignoring case.
				foreach(File_Info sourcefileInfo in SourceFileInfo)
				{
					if(name.ToLower()== sourcefileInfo.getName().ToLower())			
					{
						found = true;
						break;

					}

				}

				if(!found)
				{
					deleted.Add(name);
					//add to Delete list
				}
			}
			
			
		}

		/// <summary>
		/// This compares each file's age against its own side's clock, not the two timestamps
		/// directly. For example, with source clock 12:00 and source file 10:00 (2h), and
		/// destination clock 12:00 and destination file 11:00 (1h), 2h &gt; 1h gives true: the
		/// source copy is older. Equal ages give false.
		/// </summary>
		private  bool NewFileOverwriting(File_Info sourcef,File_Info destf,System.DateTime sourcedt,System.DateTime destdt)
		{
			if(((sourcedt.Ticks -sourcef.getDateTime().Ticks)) > ((destdt.Ticks- destf.getDateTime().Ticks))) 
				return true;
			else
				return false;
		}


		public string getComparisonInfoReg(RegistryInterface.RegKeyObject sourcevalues,RegistryInterface.RegKeyObject destvalues,string command)
		{
			System.Collections.ArrayList equalnames = new System.Collections.ArrayList();
			System.Collections.ArrayList types = new System.Collections.ArrayList();
			System.Collections.ArrayList destEqualValues = new System.Collections.ArrayList();
			System.Collections.ArrayList sourceEqualValues = new System.Collections.ArrayList();
			
			

			// entryNames, entryTypes and entryValues are read as parallel lists sharing one index.
			// Names match case-sensitively here, and every matching pair, duplicates included,
			// adds one report entry.
			for(int i=0;i<destvalues.entryNames.Count;i++)
			{
				for(int j=0;j<sourcevalues.entryNames.Count;j++) //finding equal entry names whose value are different
				{
					if( ((string)destvalues.entryNames[i])== ((string)sourcevalues.entryNames[j]) && ((string)destvalues.entryTypes[i])== ((string)sourcevalues.entryTypes[j]) && ((string)destvalues.entryValues[i])!= ((string)sourcevalues.entryValues[j]))
					{

						destEqualValues.Add(destvalues.entryValues[i]) ;
						sourceEqualValues.Add(sourcevalues.entryValues[j]);
						types.Add(sourcevalues.entryTypes[j]);
						equalnames.Add(sourcevalues.entryNames[j]);						
					}
				}

			}

			// This stores indexes into destvalues, so the report later reads name, type and value
			// back from the parallel lists.
			ArrayList deletedNamesIndex = new ArrayList();

			if(command == "MATCHKEY")
			{
				for(int i=0;i<destvalues.entryNames.Count;i++)  //checking for entries to be deleted
				{
					bool NamePresent = false;
					string destname = (string)destvalues.entryNames[i];
					for(int j=0;j<sourcevalues.entryNames.Count;j++) 
					{
						// Unlike the overwrite search above, this name test ignores case.
						if(destname.ToLower()== ((string)sourcevalues.entryNames[j]).ToLower()) //no check for type and value as name already in incremental sync
						{
							NamePresent = true;
							break;
						}
					}
					if(!NamePresent)
					{
						deletedNamesIndex.Add(i);//add to delete list
					}
				}
			
			}


			//create Comparison Info String

			string compareInfo = "Comparison Report\r\n=================\r\n";
			compareInfo = compareInfo + "Following reg key values will be overwritten\r\n\r\n";
			for(int i=0;i<equalnames.Count;i++)
			{
				compareInfo = compareInfo+"Name = "+equalnames[i]+"\r\nType = "+types[i]+"\r\n";			
				compareInfo = compareInfo+"Old Value = "+destEqualValues[i]+"\r\nNew Value = "+sourceEqualValues[i]+"\r\n\r\n";
				
			}
		
			compareInfo = compareInfo + "\r\n\r\nFollowing reg key values will be deleted\r\n\r\n";
			// A destination name missing from the source is reported with its current value, which
			// would be lost.
			foreach(int index in deletedNamesIndex)
			{
				compareInfo = compareInfo+"Name = "+destvalues.entryNames[index]+"\r\nType = "+destvalues.entryTypes[index]+"\r\n";			
				compareInfo = compareInfo+"Value = "+destvalues.entryValues[index]+"\r\n\r\n";
			}

			compareInfo =  compareInfo.TrimEnd(new char[]{',',' '});

			return compareInfo;


		}

	}
}
