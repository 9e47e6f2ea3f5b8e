/*
 * Rates a password in one pass over its characters, counting character classes, same-class runs
 * and repeated letters, then counts alphabetic and numeric three-character sequences. These counts
 * are combined into a score clamped to 0–100 and mapped to one of five strength bands. A null
 * password throws from ToCharArray; an empty one scores 0.
 */
using System;
using System.Collections;

namespace TalreRix.GuiTool.Engine
{
	public class PasswordStrengthChecker
	{
		public static PasswordStrength Verify(string pwd)
		{
			int score=0;

			int iUpperCase=0;
			int iLowerCase=0;
			int iDigit=0;
			int iSymbol=0;
			int iMidChar=0;

			int iUnqChar=1;
			int iRepChar=1;
			int iConsecAlphaUC=0;
			int iConsecAlphaLC=0;
			int iConsecNumber=0;
			int iCharTypes=0;

			Hashtable charMemory=new Hashtable();
			int iSeqAlpha=0;
			int iSeqNumber=0;

			string strAlphas="abcdefghijklmnopqrstuvwxyz";
			string strNumbers="01234567890";

			// iCharTypes holds the previous character's class (3 digit, 1 upper, 2 lower, 0 symbol
			// or punctuation), so each repeat of a class extends its run counter; characters in
			// none of these classes, such as spaces, leave it unchanged.
			foreach(char i in pwd.ToCharArray())
			{
				if(char.IsDigit(i))
				{
					iDigit+=1;
					if(iCharTypes==3)
						++iConsecNumber;
					iCharTypes=3;
				}
				if(char.IsUpper(i))
				{
					iUpperCase +=1;
					if(iCharTypes==1)
						++iConsecAlphaUC;
					iCharTypes=1;
				}
				if(char.IsLower(i))
				{
					iLowerCase+=1;
					if(iCharTypes==2)
						++iConsecAlphaLC;
					iCharTypes=2;
				}
				if(char.IsSymbol(i) || char.IsPunctuation(i))
				{
					iSymbol +=1;
					iCharTypes=0;
				}
				if(char.IsLetter(i))
				{
					// Letters are compared case-insensitively; iRepChar starts at 1, so it exceeds
					// 1 only once a letter recurs.
					if(charMemory.Contains(char.ToLower(i)))
						iRepChar +=1;
					else
						charMemory.Add(char.ToLower(i),0);
					
					if(iUnqChar>1)
						iMidChar=iUnqChar-1;
				}
				if(iUpperCase>0||iLowerCase>0)
				{
					if(char.IsDigit(i) || char.IsSymbol(i))
						iUnqChar+=1;
				}
			}

			// Each three-letter window of the alphabet, forward or reversed, counts once if it
			// appears anywhere in the lowercased password.
			for(int s=0;s<23;s++)
			{
				string sFwd=strAlphas.Substring(s,3);
				string sRev=strReverse(sFwd);
				if(pwd.ToLower().IndexOf(sFwd)!=-1 || pwd.ToLower().IndexOf(sRev)!=-1)
				{
					iSeqAlpha+=1;
				}
			}

			for(int s=0;s<8;s++)
			{
				string sFwd=strNumbers.Substring(s,3);
				string sRev=strReverse(sFwd);
				if(pwd.ToLower().IndexOf(sFwd)!=-1 || pwd.ToLower().IndexOf(sRev)!=-1)
				{
					iSeqNumber+=1;
				}
			}

			// Example "abc": 3*4=12, no uppercase bonus, lowercase adds (3-3)*2=0, no digits or
			// symbols -3, two lowercase runs -4, sequence "abc" -3, giving 2, VeryWeak.
			score=pwd.Length*4;
			if(iUpperCase>0)
				score+=(pwd.Length-iUpperCase)*2;
			if(iLowerCase>0)
				score+=(pwd.Length-iLowerCase)*2;
			score+=iDigit*4;
			score+=iSymbol*6;
			score+=iMidChar*2;
			{
				int iReq=0;
				if(pwd.Length>=8)
					++iReq;
				if(iUpperCase>0)
					++iReq;
				if(iLowerCase>0)
					++iReq;
				if(iDigit>0)
					++iReq;
				if(iSymbol>0)
					++iReq;
				if(iReq>3)
					score+=iReq*2;
			}
			if(iDigit==0 && iSymbol==0)
				score-=pwd.Length;
			if(iDigit==pwd.Length)
				score-=pwd.Length;
			if(iRepChar>1)
			{
				if(pwd.Length<8)
					score-=iRepChar*(iRepChar-1);
				else
					score-=iRepChar*2;
			}
			score-=iConsecAlphaUC*2;
			score-=iConsecAlphaLC*2;
			score-=iConsecNumber*2;
			score-=iSeqAlpha*3;
			score-=iSeqNumber*3;

			if(score>100)
				score=100;
			else if(score<0)
				score=0;

			if(score>= 0 && score < 20)
				return PasswordStrength.VeryWeak;
			else if(score>=20 && score < 40)
				return PasswordStrength.Weak;
			else if(score>=40 && score < 60)
				return PasswordStrength.Good;
			else if(score>=60 && score < 80)
				return PasswordStrength.Strong;
			else if(score>=80 && score <= 100)
				return PasswordStrength.VeryStrong;
			else
				throw new ArgumentOutOfRangeException("nScore");
		}

		/// <summary>
		/// Prepends each character in turn, so "abc" becomes "cba".
		/// </summary>
		private static string strReverse(string str)
		{
			string sR=string.Empty;
			for(int i=0;i<str.Length ;i++)
				sR=str[i]+sR;
			return sR;
		}
	}
}
