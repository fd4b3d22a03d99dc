/*
 * Declares winuser.h and GDI entry points of coredll together with their message, window, drawing
 * and metric constants. GraphicalUtilities in this document reads the display density by calling
 * three of these in order: GetDC, then GetDeviceCaps with LOGPIXELSX and LOGPIXELSY, then
 * ReleaseDC on the same context. The message functions share the MSG structure. GetMessage or
 * PeekMessage fills it, and TranslateMessage and DispatchMessage then take it.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;


namespace JalviBex.Common.PInvokeLibrary
{
	#region Win32 winuser.h correspondence
	public class Winuser
	{
		/// <summary>
		/// Values for the wRemoveMsg argument of PeekMessage. PM_REMOVE takes the message off the
		/// queue, while PM_NOREMOVE leaves it there.
		/// </summary>
		public ushort PM_NOREMOVE = 0x0000;
		public ushort PM_REMOVE = 0x0001;
		public ushort PM_NOYIELD = 0x0002;

		private Winuser()
		{
		}

		#region Colors
		/// <summary>
		/// GetSysColor indices carry this flag bit on top of the base index, so COLOR_WINDOW is
		/// 0x40000005.
		/// </summary>
		public const int SYS_COLOR_INDEX_FLAG	= 0x40000000;
		public const int COLOR_WINDOW			= (SYS_COLOR_INDEX_FLAG | 5);
		public const int COLOR_HIGHLIGHT		= (SYS_COLOR_INDEX_FLAG | 13);
		#endregion

		#region DrawFrameControl flags
		public const int DFC_BUTTON			= 4;
		public const int DFCS_BUTTONCHECK	= 0x0000;
		public const int DFCS_CHECKED		= 0x0400;
		#endregion

		/// <summary>
		/// pt_x and pt_y stand in for the native POINT member. The default sequential layout of a
		/// C# struct keeps the field order the native code expects.
		/// </summary>
		public struct MSG 
		{
			public IntPtr hwnd;
			public uint message;
			public IntPtr wParam;
			public IntPtr lParam;
			public uint time;
			public int pt_x;
			public int pt_y;
		};


		//LRESULT DispatchMessage(const MSG*	lpmsg);
		[DllImport("coredll")]
		public static extern int DispatchMessage(ref MSG  lpMsg);

		//BOOL PostMessage(
		// HWND hWnd,	// window handle
		// UINT Msg,	// message
		// WPARAM wParam,	// first message parameter
		// LPARAM lParam 	// second message parameter
		//);
		[DllImport("coredll")]
		public static extern int PostMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);

		//void PostQuitMessage(int nExitCode); 
		[DllImport("coredll")]
		public static extern void PostQuitMessage(int nExitCode);



	    /// <summary>
	    /// Returns a COLORREF with red in the low byte, so it must be unpacked into components
	    /// before building a Color.
	    /// </summary>
	    [DllImport("coredll")]
		public static extern uint GetSysColor (int nIndex);

		[DllImport("coredll")]
		public static extern int GetWindowThreadProcessId(IntPtr hWnd, ref uint lpdwProcessId);

		/// <summary>
		/// Waits until the target window procedure has handled the message, unlike PostMessage,
		/// which only queues it.
		/// </summary>
		[DllImport("coredll")]
		public static extern int SendMessage(IntPtr hWnd, uint msg, uint wParam, uint lParam);
	    
		/// <summary>
		/// Returns false at once when no matching message is queued. Passing 0 for both filter
		/// bounds accepts every message.
		/// </summary>
		[DllImport("coredll")]
		public static extern bool PeekMessage (out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin,
			uint wMsgFilterMax, uint wRemoveMsg);

		/// <summary>
		/// Returns 0 for WM_QUIT and -1 on error, so a message loop should continue only while the
		/// result is greater than 0.
		/// </summary>
		[DllImport("coredll", EntryPoint="GetMessageW")]
		public static extern int GetMessage (out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin,uint wMsgFilterMax);

		//extern "C" BOOL WINAPI TranslateMessage(CONST MSG *lpMsg);
		[DllImport("coredll")]
		public static extern bool TranslateMessage(out MSG lpMsg);

	    [DllImport("coredll")]  
		public static extern IntPtr LoadImage(IntPtr hinst,	// handle to the instance that contains the image
			string lpszName,	// name or identifier of image
			uint uType,	// type of image
			Int32 cxDesired,	// desired width
			Int32 cyDesired,	// desired height
			uint fuLoad 	// load flags
			);

		[DllImport("coredll")]
		public static extern IntPtr GetActiveWindow();

		[DllImport("coredll")]  
		public static extern IntPtr GetWindow(IntPtr hWnd, GW nCmd);

		[DllImport("coredll")]  
		public static extern IntPtr GetCapture();

		[DllImport("coredll")]
		public static extern bool MoveWindow(
			IntPtr hWnd,		// window handle
			int X,	// horizontal position
			int Y,	// vertical position
			int nWidth,	// window width
			int nHeight,	// window height
			bool bRepaint 	// repaint option
			);


		[DllImport("coredll")]
		public static extern IntPtr FindWindow(string className, 
			string wndName); 

		// Window name given as a pointer, so that it can be null
		[DllImport("coredll", EntryPoint="FindWindowW")] 
		public static extern IntPtr FindWindow2(string className, IntPtr wndName); 

		[DllImport("coredll")]
		public static extern bool PostMessage(IntPtr hWnd,uint Msg,IntPtr wParam,IntPtr lParam);


		[DllImport("coredll")]
		public static extern IntPtr ShowWindow(IntPtr hWnd, int cmd);

		[DllImport("coredll")]  
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		[DllImport("coredll")] // returns int32
		public static extern int SetWindowText(IntPtr hWnd,string windowName);
		
		/// <summary>
		/// With LOGPIXELSX or LOGPIXELSY this returns dots per inch. GraphicalUtilities divides
		/// that by 96, so 192 dpi gives a scale of 2.0.
		/// </summary>
		[DllImport("coredll")]
		public static extern int GetDeviceCaps(
			IntPtr hdc,	// device-context handle
			int nIndex 	// index of capability to query
			);


		[DllImport("coredll")]
		public static extern int GetSystemMetrics(int nIndex);

		/// <summary>
		/// Passing IntPtr.Zero returns the device context of the whole screen. Each successful call
		/// needs a matching ReleaseDC.
		/// </summary>
		[DllImport("coredll")]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("coredll")]
		public static extern IntPtr CreateCompatibleDC(
			IntPtr hdc	// handle to device context
			);
		
		[DllImport("coredll")]
		public static extern bool ReleaseDC (IntPtr hWnd, IntPtr hDC);

		[DllImport("coredll")]
		public static extern bool DrawIconEx(IntPtr hdc, int xLeft, int yTop,
			IntPtr hIcon, int cxWidth, int cyWidth,
			uint istepIfAniCur, int hbrFlickerFreeDraw, DI_Flags diFlags);

		// extern "C" __declspec(dllimport) HICON LoadIconW(HINSTANCE hInst, LPCWSTR iconName);

		[DllImport("coredll.dll")]
			public static extern IntPtr LoadIcon(IntPtr hInst, string iconName);

		[DllImport("coredll", EntryPoint = "DestroyIcon")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// Fills at most nBufPoints entries of pptBuf and writes the number actually stored to
		/// pnPointsRetrieved. The array must hold at least nBufPoints points.
		/// </summary>
		[DllImport("coredll.dll")]
		public static extern bool GetMouseMovePoints(
			Point[] pptBuf, 
			uint nBufPoints,
			ref uint pnPointsRetrieved
			);

		/// <summary>
		/// GetSystemMetrics indices for the pixel width and height of standard icons; the
		/// SM_CXSMICON pair gives small icons.
		/// </summary>
		public const int SM_CXICON		= 11;
		public const int SM_CYICON		= 12;

		public const int SM_CXSMICON	= 49;
		public const int SM_CYSMICON	= 50;

		/// <summary>
		/// GetDeviceCaps indices for logical pixels per inch along the horizontal and vertical
		/// axes.
		/// </summary>
		public const int LOGPIXELSX		= 88;
		public const int LOGPIXELSY		= 90;

		
		#region LoadImage flags
		public const int IMAGE_BITMAP	= 0;
		public const int IMAGE_ICON		= 1;
		public const int IMAGE_CURSOR	= 2;
		#endregion

	
	#region EditProcHandler implementation flags
		/// <summary>
		/// Edit-control message whose argument is one of the EIM_ input modes listed below.
		/// </summary>
		public const uint EM_SETINPUTMODE = 0x00DE;

		// input mode flags
		public const int EIM_SPELL	= 0x0000;
		public const int EIM_AMBIG	= 0x0001;
		public const int EIM_NUMBERS= 0x0002;
		public const int EIM_TEXT	= 0x0003;
		#endregion

		#region GetMessage flags
		// Message selector flags

		public const ushort QS_KEY = 1;	//Win32 = 0x0001
		public const ushort QS_MOUSEMOVE = 2;	//Win32 = 0x0002
		public const ushort QS_MOUSEBUTTON = 4; //Win32 = 0x0004 ...
		public const ushort QS_POSTMESSAGE = 8;
		public const ushort QS_TIMER = 16;
		public const ushort QS_PAINT = 32;
		public const ushort QS_SENDMESSAGE = 64;

		// Group of amalgamating flags
		public const ushort QS_MOUSE = (QS_MOUSEMOVE | QS_MOUSEBUTTON);
		/// <summary>
		/// QS_INPUT is 7, since mouse move, mouse button and key are 2 | 4 | 1.
		/// </summary>
		public const ushort QS_INPUT = (QS_MOUSE | QS_KEY );
		public const ushort QS_ALLEVENTS = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER);
		/// <summary>
		/// All seven single bits combined give 127. QS_ALLEVENTS gives 31 because it leaves out
		/// paint and sent messages. These masks serve as dwWakeMask for
		/// MsgWaitForMultipleObjectsEx.
		/// </summary>
		public const ushort QS_ALLINPUT = (QS_INPUT | QS_POSTMESSAGE | QS_TIMER | QS_PAINT | QS_SENDMESSAGE);
		#endregion

		#region ShowWindow flags
		/// <summary>
		/// Values for the cmd argument of ShowWindow. SW_SHOWNA and SW_SHOWNOACTIVATE display the
		/// window without activating it.
		/// </summary>
		public const int SW_HIDE            = 0;
		public const int SW_SHOWNORMAL      = 1;
		public const int SW_SHOWNOACTIVATE  = 4;
		public const int SW_SHOW			= 5;
		public const int SW_MINIMIZE		= 6;
		public const int SW_SHOWNA			= 8;
		#endregion

		#region DrawIconEx flags
		/// <summary>
		/// DI_NORMAL is 3, that is DI_MASK | DI_IMAGE, so DrawIconEx draws with both the mask and
		/// the image.
		/// </summary>
		public enum DI_Flags
		{
			DI_MASK = 1,
			DI_IMAGE = 2,
			DI_NORMAL = 3
		}
		#endregion

		#region GetWindow commands
		/// <summary>
		/// GetWindow commands. HWNDNEXT and HWNDPREV walk sibling windows, CHILD returns the first
		/// child and OWNER the owner window.
		/// </summary>
		public enum GW
		{
			HWNDFIRST = 0,
			HWNDLAST = 1,
			HWNDNEXT = 2,
			HWNDPREV = 3,
			OWNER = 4,
			CHILD = 5
		}
		#endregion

	}
	#endregion // winuser.h correspondence

	}
