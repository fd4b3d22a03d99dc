using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using C;
using Microsoft.WindowsCE.Forms;

namespace Device
{
	public class MessagePump
	{
		private MessagePump() { }
		
		private static EventHandler Shutdown;
		
		private static ArrayList m_Filters = new ArrayList();
		
		private static Form m_Form = null;
		
		private static CursorInfo.az m_Msg = new CursorInfo.az();

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void AddExitHandler(EventHandler handler)
		{
			Shutdown += handler;
		}

		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void RemoveExitHandler(EventHandler handler)
		{
			Shutdown -= handler;
		}

		public static void Run() 
		{
			SigFinish();
		}

		public static void RunWithForm(Form form) 
		{
			m_Form = form;
			form.Closed += new EventHandler(OnClosed);
			SigFinish();
		}

		public static void Exit()
		{
			CursorInfo.vb(0);
		}
		
		public static void PumpMessages()
		{
			while(CursorInfo.A(out m_Msg, IntPtr.Zero, 0, 0, 0))
			{
				PeekInternal();
			}
		}
		
		public static void AddMessageFilter(MessageFilter filter)
		{
			m_Filters.Add(filter);
		}
		
		public static void RemoveMessageFilter(MessageFilter filter)
		{
			m_Filters.Remove(filter);
		}
		
		private static void SigFinish() 
		{
			if (m_Form != null)
			{
				m_Form.Visible = true;
			}
			while(PeekInternal());

			// call all shutdown
			CallShutdown();
			GC.GetTotalMemory(true);
		}
		
		private static bool PeekInternal()
		{
			if(CursorInfo.A(out m_Msg, IntPtr.Zero, 0, 0) == 0)
				return false;

			Microsoft.WindowsCE.Forms.Message msg;
			foreach (MessageFilter filter in m_Filters)
			{
				msg = Microsoft.WindowsCE.Forms.Message.Create(
					m_Msg.A, 
					(int)m_Msg.jz, 
					m_Msg.a, 
					m_Msg.B);
					
				if (filter.A(ref msg))
				{
					return true;
				}
			}
			
			CursorInfo.A(out m_Msg);
			CursorInfo.vd(ref m_Msg);
			
			return true;
		}

		private static void CallShutdown()
		{
			if (m_Form != null)
			{
				m_Form.Dispose();
			}
			if (Shutdown != null)
			{
				Shutdown(null, null);
			}
		}

		private static void OnClosed(Object sender, EventArgs e)
		{
			CursorInfo.vb(0);
		}
	}

	public class CommandLineArgs
	{
		private string[] args;
		
		public string this[string name]
		{
			get
			{
				for(int i = 0; i < args.Length; i++)
				{
					if(args[i].ToLower() == name.ToLower())
						return "1";
					
					if(args[i].ToLower().StartsWith(name.ToLower() + '='))
					{
						int pos = args[i].IndexOf('=') + 1;
						if(pos > 0)
							return args[i].Substring(pos);
					}
				}
				return null;
			}
		}
		
		public CommandLineArgs(string[] _args)
		{
			args = _args;
		}
	}
}
