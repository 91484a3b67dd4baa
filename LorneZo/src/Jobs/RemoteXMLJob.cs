/*
 * Reads a whole remote XML job file into memory as raw bytes; LineJob creates one per print
 * controller and keeps the list as its job data.
 */
using System;
using System.IO;

using Garvaren.Interface;
using Garvaren.Variables;
using LorneZo.Hardware;
using LorneZo.Properties;

namespace LorneZo.Jobs {
	class RemoteXmlJob {
		public string JobName { get; private set; }

		public byte[] JobData { get; private set; }

		public RemoteXmlJob() {

		}

		public void Load(string jobFilePath) {
			FileStream fs = null;

			try {
				fs = new FileStream(jobFilePath, FileMode.Open, FileAccess.Read);
			}
			catch (Exception ex) {
                System.Diagnostics.Debug.WriteLine(ex.Message);
			}

			// When opening failed, the exception only reached debug output and JobData keeps its
			// earlier value, null on a new instance.
			if (fs != null) {
				BinaryReader binaryReader = new BinaryReader(fs);
				this.JobData = binaryReader.ReadBytes((int)fs.Length);
				binaryReader.Close();
			}
		}
	}
}
