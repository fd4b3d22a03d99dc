/*
 * Runs a hand-written Windows message loop with pluggable message filters and exit callbacks, and
 * parses command-line switches written as name or name=value. MessagePump keeps all of its state
 * in static fields, so a process has a single loop. RunWithForm or Run spins until a quit message
 * arrives, then disposes the form, raises the exit handlers and forces a collection. Filters see
 * each message before translation and dispatch and can swallow it.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using JalviBex.Common.PInvokeLibrary;
using Microsoft.WindowsCE.Forms;

namespace Device
{
	public class MessagePump
	{
		private MessagePump() { }
		
		private static EventHandler Shutdown;
		
		private static ArrayList m_Filters = new ArrayList();
		
		private static Form m_Form = null;
		
		/// <summary>
		/// This one struct is reused by every GetMessage and PeekMessage call, so it always holds
		/// the most recently fetched message.
		/// </summary>
		private static Winuser.MSG m_Msg = new Winuser.MSG();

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
			RunMessageLoop();
		}

		public static void RunWithForm(Form form) 
		{
			m_Form = form;
			// Closing the form posts the quit message that ends RunMessageLoop, and the loop then
			// disposes the form.
			form.Closed += new EventHandler(OnClosed);
			RunMessageLoop();
		}

		public static void Exit()
		{
			Winuser.PostQuitMessage(0);
		}
		
		public static void PumpMessages()
		{
			// PeekMessage with zero flags only checks whether a message is waiting.
			// ProcessNextMessage then removes it with GetMessage, so this drains the queue and
			// returns once the queue is empty.
			while(Winuser.PeekMessage(out m_Msg, IntPtr.Zero, 0, 0, 0))
			{
				ProcessNextMessage();
			}
		}
		
		public static void AddMessageFilter(MessageHooks.IMessageFilter filter)
		{
			m_Filters.Add(filter);
		}
		
		public static void RemoveMessageFilter(MessageHooks.IMessageFilter filter)
		{
			m_Filters.Remove(filter);
		}
		
		private static void RunMessageLoop() 
		{
			if (m_Form != null)
			{
				m_Form.Visible = true;
			}
			while(ProcessNextMessage());

			// call all shutdown
			CallShutdown();
			// Passing true makes GetTotalMemory force a garbage collection before it returns.
			GC.GetTotalMemory(true);
		}
		
		private static bool ProcessNextMessage()
		{
			if(Winuser.GetMessage(out m_Msg, IntPtr.Zero, 0, 0) == 0)
				return false;

			Microsoft.WindowsCE.Forms.Message msg;
			// Each filter gets its own freshly built Message, so changes a filter makes through
			// ref reach neither later filters nor dispatch. The first filter that returns true
			// consumes the message and skips translate and dispatch.
			foreach (MessageHooks.IMessageFilter filter in m_Filters)
			{
				msg = Microsoft.WindowsCE.Forms.Message.Create(
					m_Msg.hwnd, 
					(int)m_Msg.message, 
					m_Msg.wParam, 
					m_Msg.lParam);
					
				if (filter.ProcessMessage(ref msg))
				{
					return true;
				}
			}
			
			Winuser.TranslateMessage(out m_Msg);
			Winuser.DispatchMessage(ref m_Msg);
			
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
			Winuser.PostQuitMessage(0);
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
					// Matching ignores case and the first matching argument wins. For {"/Debug",
					// "mode=fast"}, this["/debug"] gives "1" and this["mode"] gives "fast"; an
					// argument "mode=" alone would give an empty string.
					if(args[i].ToLower() == name.ToLower())
						return "1";
					
					if(args[i].ToLower().StartsWith(name.ToLower() + '='))
					{
						int pos = args[i].IndexOf('=') + 1;
						if(pos > 0)
							return args[i].Substring(pos);
					}
				}
				// Returns null when no argument matches the name, either bare or followed by '='.
				return null;
			}
		}
		
		public CommandLineArgs(string[] _args)
		{
			args = _args;
		}
	}
}
