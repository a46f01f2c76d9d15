/*
 * Holds one endpoint-to-phone association as public string fields, which the constructor fills in
 * one step.
 */
using Alvavan.Interfaces;
using Alvavan.LoggingFramework;

namespace Alvavan.Providers.DrataviaProvider
{
	public class DevAssociation
	{
		public string endpointType;
		public string endpointIP;
		public string endpointExt;
		public string protocol;
		public string numOfCamera;
		public string camControlAllowed;
		public string phoneIP;
		public string phoneExt;
		public string pwRequired;
		public string password;
		/// <summary>
		/// Copies each argument into the field of the same name. Counts and flags such as
		/// numOfCamera and pwRequired stay strings, with no parsing or checking.
		/// </summary>
		public DevAssociation(string endpointType,string endpointIP,string endpointExt,string protocol,string numOfCamera,string camControlAllowed,string phoneIP,string phoneExt,string pwRequired,string password)
		{
			this.endpointType = endpointType;
			this.endpointIP = endpointIP;
			this.endpointExt = endpointExt;
			this.protocol = protocol;
			this.numOfCamera = numOfCamera;
			this.camControlAllowed = camControlAllowed;
			this.phoneIP = phoneIP;
			this.phoneExt = phoneExt;
			this.pwRequired = pwRequired;
			this.password = password;

		}
	}
}
