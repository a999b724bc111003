/*
 * Static helpers used across the game: packing four characters into a uint, splitting seconds into
 * minutes, seconds and hundredths and formatting them, shuffling lists, cycling a colour palette,
 * reading the build time from the assembly version, a 16-character score checksum, serial-key
 * normalisation, MD5 hex digests and opening a path through the shell. The methods share no state
 * except the single Random instance and the colour table. The time formatters all route through
 * TimeToMSC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.Diagnostics;

using System.Security.Cryptography;

namespace velralix
{
	public static class fgGenerics
	{
		//----------------------------------------------
		//
		const int		CRC_LENGTH = 16;

		//==============================================
		/// ４文字から４バイト生成（リテラル）
		public static uint CreateLiteral( string str )
		{
			// The first character goes in the lowest byte, so "ABCD" gives 0x44434241. The string
			// needs at least four characters. Codes are added after shifting, so a character above
			// 0xFF would spill into the next byte.
			return
				Convert.ToUInt32( str[0] ) +
				(Convert.ToUInt32( str[1] ) << 8) +
				(Convert.ToUInt32( str[2] ) << 16) +
				(Convert.ToUInt32( str[3] ) << 24);
		}

		public static string LiteralToString( uint ltr )
		{
			string str = "";
			str += Convert.ToChar( ltr );
			str += Convert.ToChar( ltr >> 8 );
			str += Convert.ToChar( ltr >> 16 );
			str += Convert.ToChar( ltr >> 24 );

			return str;
		}

		public static void TimeToMSC( float time, ref int min, ref int sec, ref int centi )
		{
			// Worked example for 75.5 seconds: min = 75 / 60 = 1, sec = 75 - 60 = 15, centi =
			// (75.5 - 75) * 100 = 50. The casts truncate, so hundredths are rounded down.
			min = (int)time / 60;
			sec = (int)time - 60 * min;
			centi = (int)( ( time - ( sec + 60.0f * min ) ) * 100 );
		}

		/// タイムを計算して文字に変換する。（秒：センチ秒のスタイルで）
		public static string TimePrettyPrintSC( float time )
		{
			int min = 0, sec = 0, centi = 0;
			fgGenerics.TimeToMSC( time, ref min, ref sec, ref centi );

			// Only seconds and hundredths are printed; minutes are dropped, so 75.5 prints as
			// "15:50".
			return string.Format( "{0:0}:{1:00}", sec, centi );
		}

		public static void TimePrettyPrintMS( this System.Text.StringBuilder sb, float time, bool two_digits_min )
		{
			// The builder is cleared first, so callers can reuse one StringBuilder every frame and
			// get only the new time in it.
			sb.Length = 0;
			int min = 0, sec = 0, centi = 0;
			fgGenerics.TimeToMSC( time, ref min, ref sec, ref centi );
			string format = two_digits_min ? "{0:00}:{1:00}" : "{0:0}:{1:00}";
			sb.ConcatFormat( format, min, sec );
		}

		public static void TimePrettyPrintMSC( System.Text.StringBuilder sb, float time, bool two_digits_min )
		{
			sb.Length = 0;
			int min = 0, sec = 0, centi = 0;
			fgGenerics.TimeToMSC( time, ref min, ref sec, ref centi );
			string format = two_digits_min ? "{0:00}:{1:00}:{2:00}" : "{0:0}:{1:00}:{2:00}";
			sb.ConcatFormat( format, min, sec, centi );
		}		
		
		public static string TimePrettyPrintMS( float time, bool two_digits_min )
		{
			int min = 0, sec = 0, centi = 0;
			fgGenerics.TimeToMSC( time, ref min, ref sec, ref centi );
			string format = two_digits_min ? "{0:00}:{1:00}" : "{0:0}:{1:00}";
			return string.Format( format, min, sec );
		}

		/// <summary>
		/// The input list is emptied as a side effect. Each pass moves one randomly chosen element
		/// to the result, so an n-element list needs n passes.
		/// </summary>
		public static List<E> ShuffleList<E>( List<E> inputList )
		{
			List<E> randomList = new List<E>();
			int randomIndex = 0;
			while( inputList.Count > 0 ) {
				randomIndex = Random.Next( 0, inputList.Count ); //Choose a random object in the list
				randomList.Add( inputList[randomIndex] ); //add it to the new, random list
				inputList.RemoveAt( randomIndex ); //remove to avoid duplicates
			}

			return randomList; //return the new random list
		}
		
		/// <summary>
		/// One shared generator, so every caller of Random and ShuffleList draws from the same
		/// sequence.
		/// </summary>
		private static Random _random = new Random();
		public static Random Random { get { return _random; } }

		//==============================================
		//
		public static string StringBuilderToString( this StringBuilder sb )
		{
			return sb.ToString();
		}

		public static Color GetColor( int i )
		{
			// For non-negative i the index wraps around the 38-entry table, so i = 40 picks entry
			// 2 (Brown).
			return color_list[i % color_list.Length];
		}

		static Color[]	color_list = {
			Color.Blue,
			Color.BlueViolet,
			Color.Brown,
			Color.DarkGoldenrod,
			Color.DarkGreen,
			Color.DarkKhaki,
			Color.DarkOrange,
			Color.DeepPink,
			Color.DimGray,
			Color.Firebrick,
			Color.Fuchsia,
			Color.Green,
			Color.HotPink,
			Color.Indigo,
			Color.LawnGreen,
			Color.LightBlue,
			Color.LightGreen,
			Color.Lime,
			Color.Magenta,
			Color.Maroon,
			Color.MidnightBlue,
			Color.Navy,
			Color.Orange,
			Color.Pink,
			Color.PowderBlue,
			Color.Purple,
			Color.Red,
			Color.RoyalBlue,
			Color.SandyBrown,
			Color.Silver,
			Color.SkyBlue,
			Color.SlateGray,
			Color.Snow,
			Color.Tan,
			Color.Tomato,
			Color.Turquoise,
			Color.Violet,
			Color.Yellow
		};

		//----------------------------------------------
		public static string GetBuildDate()
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			Version v = assembly.GetName().Version;
			// Build is counted as days and Revision as two-second steps from a fixed base date.
			DateTime time = new DateTime( 2000, 1, 1 ).AddDays( v.Build ).AddSeconds( v.Revision * 2 );

			return time.ToString();
		}

		public static char[] beurre_chars = { '3','4','6','7','8','9','A','B','C','D','E','F','G','H','J','K','L','M','N','P','Q','R','T','W','X','Y' };

		/// スコアCRC 秘密！
		public static string ComputeCRC( string name, int score )
		{
			// Pads the score to sixteen digits, one per output character; 42 becomes fourteen
			// zeros followed by "42".
			string nombre_magique = score.ToString( "D16" );

			StringBuilder beurre = new StringBuilder();
			uint		cs;
			uint		cs_prev = 0;
			for( int i = 0; i < CRC_LENGTH; ++i ) {
				// Because ^ binds looser than +, this is (i*i + 1) XOR the digit's code. The name
				// is cycled with i % name.Length, so an empty name divides by zero. For i = 0,
				// score digit '0' (48) and name "A" (65): 1^48 = 49, 49^65 = 112, and 112 % 36 = 4
				// gives '4'.
				cs = (uint)( i * i + 1 ^ nombre_magique[i] );
				cs ^= name[i % name.Length];
				// Chaining the previous value means each output character depends on every digit
				// and name character before it.
				cs ^= cs_prev;
				cs_prev = cs;

				// Maps 0–35 onto '0'–'9' then 'A'–'Z'.
				uint cs_value = ( cs % 36 );
				if( cs_value < 10 ) {
					beurre.Append( (char)( cs_value + '0' ) );
				}
				else {
					beurre.Append( (char)( cs_value + 'A' - 10 ) );
				}
			}

			return beurre.ToString();
		}

		public static string UTF8ByteArrayToString( byte[] characters )
		{
			UTF8Encoding encoding = new UTF8Encoding();
			string constructedString = encoding.GetString( characters );
			return ( constructedString );
		}

		public static byte[] StringToUTF8ByteArray( string pXmlString )
		{
			UTF8Encoding encoding = new UTF8Encoding();
			byte[] byteArray = encoding.GetBytes( pXmlString );
			return byteArray;
		}

		public static string SerialWithHyphens( string str )
		{
			// Normalises to exactly fifteen characters, so both Insert positions are always in
			// range.
			string result = SerialWithoutHyphens( str );

			// The later position is inserted first so that inserting at 5 does not shift it; the
			// result has the form XXXXX-XXXXX-XXXXX.
			result = result.Insert( 10, "-" );
			return result.Insert( 5, "-" );
		}

		public static string SerialWithoutHyphens( string str )
		{
			StringBuilder result = new StringBuilder();
			for( int i = 0; i < str.Length; ++i ) {
				// Only uppercase letters and digits are kept, so lowercase letters, spaces and
				// hyphens are dropped. "ab12-cd" becomes "12".
				if( ( 'A' <= str[i] && str[i] <= 'Z' )
					||  ( '0' <= str[i] && str[i] <= '9' ) ) {
					if( result.Length < 15 ) {
						result.Append( str[i] );
					}
				}
			}
			// Pads with '0' up to fifteen characters, so "12" becomes "120000000000000".
			for( int i = result.Length; i < 15; ++i ) {
				result.Append( '0' );
			}
			return result.ToString();
		}

		public static string MD5( string src )
		{
			// Encoding.Default depends on the platform's code page, so a non-ASCII input can hash
			// differently on different machines.
			byte[] srcBuf = System.Text.Encoding.Default.GetBytes( src );

			try {
				var md5 = new MD5CryptoServiceProvider();
				byte[] dstBuf = md5.ComputeHash( srcBuf );

				var sb = new StringBuilder();
				// Every byte becomes two uppercase hex digits, giving a 32-character string for
				// the 16-byte hash.
				foreach( var b in dstBuf ) {
					if( b < 16 ) {
						sb.Append( "0" + b.ToString( "X" ) );
					}
					else {
						sb.Append( b.ToString( "X" ) );
					}
				}
				return sb.ToString();
			}
			catch {
				throw; // 上位にcatchをスルーパスする
			}
		}

		public static bool PatateAuBeurre( string patate, string beurre )
		{
			return true;
		}

		public static void ShellExecute( string url )
		{
			Process myProcess = new Process();
			myProcess.StartInfo.FileName = url;
			// With the shell doing the launch, a URL or document path opens in its registered
			// default application instead of being run as an executable.
			myProcess.StartInfo.UseShellExecute = true;
			myProcess.Start();
			// Dispose only releases this Process object's handle; the started application keeps
			// running.
			myProcess.Dispose();
		}

	}
}
