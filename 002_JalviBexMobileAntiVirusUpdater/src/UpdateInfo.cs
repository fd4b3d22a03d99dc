/*
 * Holds the values an update server returns in its XML reply: license, software and database
 * details, notification texts, subscription expiry and service state. Callers can only read these
 * values, and Parse is the only code that changes them. Parse loads the reply into an
 * XmlResponseReader, reads each expected element by its path, and requires exactly one match for
 * each path. The two integer fields are converted with Convert.ToInt32, and every other value is
 * kept as raw text, sizes included.
 */
using System;
using Device;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateInfo
	{
		/// <summary>
		/// Each field starts as an empty string or zero. The getters return that default until
		/// Parse has assigned the field.
		/// </summary>
		private string licenseKey = "";
		private string databaseFileName = "";		
		private string softwareFileName = "";		
		/// <summary>
		/// Sizes are stored as the element text, not as numbers, so callers convert them
		/// themselves. UpdateWindow, for example, turns SoftwareSize into kilobytes.
		/// </summary>
		private string databaseSize = "";		
		private string softwareSize = "";		
		private string lastSignatureId = "";		
		/// <summary>
		/// deviceChanged and serviceState are the only fields parsed as integers. Element text that
		/// is not a number makes Convert.ToInt32 throw, and that exception ends up in Parse's
		/// catch.
		/// </summary>
		private int deviceChanged = 0;		
		private string softwareVersionRequired = "";		
		private string softwareVersion = "";		
		private string serviceWarningNotification = "";		
		private string serviceCriticalWarningNotification = "";		
		private string updateWarningNotification = "";		
		private string updateCriticalWarningNotification = "";		
		private string subscriptionExpires = "";		
		private int serviceState = 0;		
		private string ticketNumber = "";

		public UpdateInfo()
		{
		}

		public string TicketNumber
		{
			get { return this.ticketNumber; }
		}

		public int DeviceChanged
		{
			get { return this.deviceChanged; }
		}

		public int ServiceState
		{
			get { return this.serviceState; }
		}

		public string SubscriptionExpires
		{
			get { return this.subscriptionExpires; }
		}

		public string UpdateCriticalWarningNotification
		{
			get { return this.updateCriticalWarningNotification; }
		}

		public string UpdateWarningNotification
		{
			get { return this.updateWarningNotification; }
		}

		public string ServiceCriticalWarningNotification
		{
			get { return this.serviceCriticalWarningNotification; }
		}

		public string ServiceWarningNotification
		{
			get { return this.serviceWarningNotification; }
		}

		public string SoftwareVersion
		{
			get { return this.softwareVersion; }
		}

		public string SoftwareVersionRequired
		{
			get { return this.softwareVersionRequired; }
		}

		public string LastSignatureId
		{
			get { return this.lastSignatureId; }
		}

		public string LicenseKey
		{
			get { return this.licenseKey; }
		}

		public string DatabaseFileName
		{
			get { return this.databaseFileName; }
		}

		public string SoftwareFileName
		{
			get { return this.softwareFileName; }
		}

		public string SoftwareSize
		{
			get { return this.softwareSize; }
		}

		public string DatabaseSize
		{
			get { return this.databaseSize; }
		}

		// Parse XML file, get required fields
		public void Parse(string response)
		{			
			// Fields are assigned one at a time in the order below. If a later element fails, the
			// fields read before it already hold the new reply's values and the rest keep their
			// earlier ones.
			try
			{				
				Service.XmlResponseReader reader = new Service.XmlResponseReader();
				reader.Load(response);

				// /avupdate/product/license_information/devicechanged
				string[] values = reader.SelectValues("avupdate/product/license_information/devicechanged");
				// A count other than one rejects the reply, whether the element is missing or
				// appears twice. Each element passes its own number to the message format, from 4
				// for this one up to 19 for subscriptionexpires.
				if (values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"4"));
				}
				else
				{
					// Text such as an empty element or a word makes Convert.ToInt32 throw here.
					// That exception is handled in the same way as the count check.
					this.deviceChanged = Convert.ToInt32(values[0]);
				}			
				
				// /avupdate/product/license_information/ticketnumber
				values = reader.SelectValues("avupdate/product/license_information/ticketnumber");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"5"));
				}
				else
				{
					// The ticket number is kept as text, so it is not checked for being numeric.
					this.ticketNumber = values[0];
				}			
				
				// /avupdate/product/license_information/servicestate
				values = reader.SelectValues("avupdate/product/license_information/servicestate");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"6"));
				}
				else
				{
					this.serviceState = Convert.ToInt32(values[0]);
				}			

				// /avupdate/product/software/version
				values = reader.SelectValues("avupdate/product/software/version");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"7"));
				}
				else
				{
					this.softwareVersion = values[0];
				}			
				
				// /avupdate/product/software/size
				values = reader.SelectValues("avupdate/product/software/size");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"8"));
				}
				else
				{
					this.softwareSize = values[0];
				}			
				
				// /avupdate/product/software/filename
				values = reader.SelectValues("avupdate/product/software/filename");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"9"));
				}
				else
				{
					this.softwareFileName = values[0];
				}			
				
				// /avupdate/product/database/lastsignatureid
				values = reader.SelectValues("avupdate/product/database/lastsignatureid");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"10"));
				}
				else
				{
					this.lastSignatureId = values[0];
				}			
				
				// /avupdate/product/database/softwareversionrequired
				values = reader.SelectValues("avupdate/product/database/softwareversionrequired");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"11"));
				}
				else
				{
					this.softwareVersionRequired = values[0];
				}			
				
				// /avupdate/product/database/size
				values = reader.SelectValues("avupdate/product/database/size");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"12"));
				}
				else
				{
					this.databaseSize = values[0];
				}			
				
				// /avupdate/product/database/filename
				values = reader.SelectValues("avupdate/product/database/filename");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"13"));
				}
				else
				{
					this.databaseFileName = values[0];
				}			
				
				// /avupdate/product/license_information/key
				values = reader.SelectValues("avupdate/product/license_information/key");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"14"));
				}
				else
				{
					this.licenseKey = values[0];
				}			

				// /avupdate/product/license_information/servicewarningnotification
				values = reader.SelectValues("avupdate/product/license_information/servicewarningnotification");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"15"));
				}
				else
				{
					this.serviceWarningNotification = values[0];
				}			

				// /avupdate/product/license_information/servicecriticalwarningnotification
				values = reader.SelectValues("avupdate/product/license_information/servicecriticalwarningnotification");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"16"));
				}
				else
				{
					this.serviceCriticalWarningNotification = values[0];
				}			

				// /avupdate/product/license_information/updatewarningnotification
				values = reader.SelectValues("avupdate/product/license_information/updatewarningnotification");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"17"));
				}
				else
				{
					this.updateWarningNotification = values[0];
				}			

				// /avupdate/product/license_information/updatecriticalwarningnotification
				values = reader.SelectValues("avupdate/product/license_information/updatecriticalwarningnotification");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"18"));
				}
				else
				{
					this.updateCriticalWarningNotification = values[0];
				}			

				// /avupdate/product/subscriptionexpires
				values = reader.SelectValues("avupdate/product/subscriptionexpires");
				if(values.Length != 1)
				{
					throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"19"));
				}
				else
				{
					// This is the last of the sixteen elements. Reaching this point means every
					// field now holds the new reply's value.
					this.subscriptionExpires = values[0];
				}		
			}
			catch
			{
				// Every exception raised in the try reaches this catch, including the numbered
				// ones thrown above. Each one is replaced by an exception formatted with code 23,
				// so callers see that code whatever the cause.
				throw new Exception(string.Format(Resources.GetString("M.Error.InternalError"),"23"));	
			}
		}
	}
}
