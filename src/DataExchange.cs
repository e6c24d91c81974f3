/*
 * Acts as a plugin entry point: Initialize fills the dependency list and the save-format list,
 * which the Dependences and FileTypesHandled getters then return, and they return null if it has
 * not run. GetTermsHandled advertises the functions that the export and import helpers provide.
 * ExpressionEvaluation passes each function call to the first helper whose IsSupport accepts it.
 * SaveFileType picks the ODT or XeLaTeX writer from the file extension.
 */
using System;
using System.IO;
using SMath.Math;
using SMath.Manager;
using SMath.Controls;
using DataExchange.Import;

namespace DataExchange 
{
	#region DataExchange
	/// <summary>
	/// Provide DataExchange.
	/// </summary>
    public class DataExchange :
        IPluginHandleEvaluation, IPluginLowLevelEvaluation, IPluginHandleFileTypes, IPluginSaveFileTypes
    {
        
        #region Private Fields

        /// <summary>
        /// Stays null until Initialize runs.
        /// </summary>
        AssemblyInfo[] assemblyInfos;
        FileType[] fileTypesHandled;

        #endregion

        #region Interface

        public void Initialize()
        {
        	assemblyInfos = 
        		new AssemblyInfo[]{
        			new AssemblyInfo("SMath Studio", new Version(0, 97), new Guid("a37cba83-b69c-4c71-9992-55ff666763bd")),
					new AssemblyInfo("Zip archive manager", "ICSharpCode.SharpZipLib.dll")
        		};
            
            // The language code is read once, here, so the labels of these file types keep the
            // language that was current at initialization.
            fileTypesHandled = new FileType[] { 
            	global::DataExchange.Save.XeLaTeX.GetFileType(GlobalParams.CurLang3Letter),
            	global::DataExchange.Save.ODT.GetFileType(GlobalParams.CurLang3Letter)
            };
		}

        #region IPlugin Members

        public AssemblyInfo[] Dependences
        {
            get { return this.assemblyInfos;}
        }

        #endregion

        #region IDisposable Members

        public void Dispose() { }
        
        #region IPluginHandleEvaluation Members

        public TermInfo[] GetTermsHandled(SessionProfile sessionProfile)
        {
            // There is one entry per function and argument-count variant, eleven in total, and
            // each must have a matching IsSupport branch in ExpressionEvaluation or calls to it
            // will go unhandled.
            return new TermInfo[]{
                global::DataExchange.Export.fwrite.GetTermInfos_2(sessionProfile),
                global::DataExchange.Export.fwrite.GetTermInfos_3(sessionProfile),
                global::DataExchange.Export.CSV.GetTermInfos_2(sessionProfile),
                global::DataExchange.Export.CSV.GetTermInfos_3(sessionProfile),
                global::DataExchange.Export.ODF.GetTermInfos_2(sessionProfile),
                global::DataExchange.Export.ODF.GetTermInfos_3(sessionProfile),
                global::DataExchange.Export.ODS.GetTermInfos_2(sessionProfile),
                global::DataExchange.Export.ODS.GetTermInfos_3(sessionProfile),
            	global::DataExchange.Import.ODS.GetTermInfos_2(sessionProfile),
            	global::DataExchange.Import.ODS.GetTermInfos_3(sessionProfile),
            	global::DataExchange.Import.ODS.GetTermInfos_4(sessionProfile)
            };
        }
        #endregion
        #endregion
        #endregion

        #region IPluginLowLevelEvaluation Members

        public bool ExpressionEvaluation(Term root, Term[][] args, ref Store store, ref Term[] result)
        {
			// Returning false for anything other than a function call leaves the term to other
			// evaluators.
			if (!(root.Type == TermType.Function))
				return false;

			// The checks run in a fixed order and the first match wins, so if two helpers both
			// accept a root, the later one is never reached.
			if (global::DataExchange.Export.fwrite.IsSupport(root))
			{
				return global::DataExchange.Export.fwrite.LowLevelEvaluation(root, args, ref store, ref result);
			}
			
			if (global::DataExchange.Export.CSV.IsSupport(root))
			{
				return global::DataExchange.Export.CSV.LowLevelEvaluation(root, args, ref store, ref result);
			}
			
			if (global::DataExchange.Export.ODF.IsSupport(root))
			{
				return global::DataExchange.Export.ODF.LowLevelEvaluation(root, args, ref store, ref result);
			}
			
			if (global::DataExchange.Export.ODS.IsSupport(root))
			{
				return global::DataExchange.Export.ODS.LowLevelEvaluation(root, args, ref store, ref result);
			}
            
			if (global::DataExchange.Import.ODS.IsSupport(root))
			{
				return global::DataExchange.Import.ODS.LowLevelEvaluation(root, args, ref store, ref result);
			}
			
			// No helper claimed the function, so it is reported as not handled.
			return false;
       }
        #endregion
        #region IPluginSaveFileTypes Members
        /// <summary>
        /// This is an explicit interface implementation, reachable only through an
        /// IPluginHandleFileTypes reference.
        /// </summary>
        FileType[] IPluginHandleFileTypes.FileTypesHandled
        {
        	get { return fileTypesHandled; }
        }

        public bool SaveFileType(System.IO.Stream stream, RegionsManager manager, FileContext context)
        {
        	// The comparison is ordinal and case-sensitive, so ".ODT" would not match and the
        	// method would return false.
        	if (context.Extension == ".odt")
        	{
        		return global::DataExchange.Save.ODT.SaveFile(stream, manager.Content, context);
        	}
        	else if (context.Extension == ".tex")
        	{
        		return global::DataExchange.Save.XeLaTeX.SaveFile(stream, manager.Content, context);
        	}
            // An unrecognized extension returns false, and nothing is written to the stream.
            return false;
        }
        
        #endregion
    }
	#endregion
}
