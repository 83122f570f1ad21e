/*
 * Root of the project file's JSON. SaveSimuTool decrypts and reads it, replaces FieldBus or
 * RFTelegram for the active tool, and writes it back.
 */
using Ralsanix.Interfaces;
using System.Collections.Generic;

namespace Ralsanix.Common.SimuResource
{
	public class ProjectFileJson
	{
		public ProjectHeaderData ProjectHeaderData;
		public SeldelinPlatformParameters PlatformParams;
		public List<VariableEntry> SimuVariables;
		public Settings SimuSettings;
		public List<Program> SimuPrograms;
		public FieldBus FieldBus;
		public RFTelegram RFTelegram;
		public string SimuHexData;
	}

}
