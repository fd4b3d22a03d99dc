namespace JalviBex.Mobile.AntiVirus
{
	using Microsoft.WindowsCE.Forms;
	using Device;
	
	/// <summary>
	/// Our message filtering and handling class.
	/// </summary>
	public class HostMessageFilter : MessageHooks.IMessageFilter
	{
        private HostContext context;
		
        public HostMessageFilter(HostContext context)
		{
		    this.context = context;
		}
		/// <summary>
		/// This is our notification or message delivery window process.
		/// </summary>
		/// <param name="m">windows message</param>
		/// <returns>whether the message was handled</returns>

		public bool ProcessMessage(ref Microsoft.WindowsCE.Forms.Message m)
		{
            switch(m.Msg)
            { 
                // Hot key messages are passed to the engine, and its result decides whether they
                // count as handled.
                case 786:
                    return this.context.HandleHotKey(ref m);
				case 0x3FF:
					break;
				// This message brings the main window forward.
				case 0x8001:
    			    this.context.ShowMainWindow();
    			    return true;
			}
			return false;
		}
	}
}
