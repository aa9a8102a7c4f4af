using System;
using System.Runtime.InteropServices;

namespace OBRELIN.BOM.AutoKeyTool
{
	/// <summary>
	/// A Windows hook (user32 SetWindowsHookEx) of a given kind, e.g. 14 the low-level mouse hook, for the whole
	/// desktop. The procedure is kept referenced while the hook is set.
	/// </summary>
	internal class KeyboardHook
	{
		internal delegate int HookProc(int nCode, int wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

		[DllImport("user32.dll")]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("user32.dll", EntryPoint = "CallNextHookEx")]
		private static extern int CallNextHook(IntPtr hhk, int nCode, int wParam, IntPtr lParam);

		private readonly HookProc _proc;
		private IntPtr _hook = IntPtr.Zero;

		internal KeyboardHook(HookProc proc)
		{
			this._proc = proc;
		}

		internal void SetHook(int idHook)
		{
			this._hook = SetWindowsHookEx(idHook, this._proc, Marshal.GetHINSTANCE(typeof(KeyboardHook).Module), 0);
		}

		internal void UnHook()
		{
			if (this._hook != IntPtr.Zero)
			{
				UnhookWindowsHookEx(this._hook);
				this._hook = IntPtr.Zero;
			}
		}

		internal int CallNextHookEx(int nCode, int wParam, IntPtr lParam)
		{
			return CallNextHook(this._hook, nCode, wParam, lParam);
		}
	}
}
