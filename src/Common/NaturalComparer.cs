using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections;

namespace Common
{
	/// <summary>
	/// 文字列の自然順ソートをするためのComparer
	/// </summary>
	public sealed class NaturalComparer : IComparer<string>
	{
		/// <summary>
		/// 2つのオブジェクトを比較して、大小関係を返します。
		/// </summary>
		public int Compare(string a, string b)
		{
			// Digit runs compare by numeric value, so "img2" sorts before "img10". The comparison
			// ignores case and gives the same order Explorer uses for file names.
			return SafeNativeMethods.StrCmpLogicalW(a, b);
		}
	}

	//========================================================================
	//StrCmpLogicalW raise ExecutionEngineException on Win7 (64bit) if use SecurityCritical
	//
	// https://stackoverflow.com/questions/15134556/calling-shlwapi-strcmplogicalw-raises-execengexception-release-mode-only
	//========================================================================
	[SuppressUnmanagedCodeSecurity]
	static class SafeNativeMethods
	{
		/// <summary>
		/// .NET の StringComparer を使っての自然順ソートは生成される文字列の種類が多く、GCストレスが非常に大きなため、
		/// エクスプローラの呼び出しているWin32のAPIを使うことにした。
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern int StrCmpLogicalW(string lpsz1, string lpsz2);
	}
}
