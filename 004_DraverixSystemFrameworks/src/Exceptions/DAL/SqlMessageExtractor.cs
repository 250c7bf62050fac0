/*
 * Pulls values out of a database error message by walking it alongside a pattern in which {*}
 * marks a value to keep and {!} a value to skip. Literal pattern characters advance both positions
 * by one without being compared. At a marker, the message is scanned forward to the literal text
 * that follows the marker, and the text in between is the value.
 */
using System;
using System.Collections.Specialized;

namespace Draverix.SystemFrameworks.Exceptions.DAL
{
	public class SqlMessageExtractor
	{
		public static StringCollection Extract(string message, string pattern)
		{
			int messageIndex=0;
			int patternIndex=0;
			bool isIgnorableMarker=false;
			StringCollection extractionResults = new StringCollection();
			while( patternIndex<pattern.Length && messageIndex<message.Length )
			{
				if( IsMarker(pattern,patternIndex,out isIgnorableMarker) )
				{
					string stopDelimiter = GetStringAfterMarker(pattern,patternIndex+3);
					// Example: pattern "Invalid column name '{*}'." and message "Invalid column
					// name 'Amount'." give delimiter "'." and extract "Amount"; a missing
					// delimiter discards all results and returns an empty collection.
					int newMessageIndex = message.IndexOf(stopDelimiter,messageIndex);
					if(newMessageIndex == -1)
					{
						//pattern mismatch
						extractionResults.Clear();
						break;
					}
					String extracted = message.Substring(messageIndex,newMessageIndex-messageIndex);
					if(!isIgnorableMarker)
						extractionResults.Add(extracted);
					patternIndex = patternIndex+3;
					messageIndex = newMessageIndex;
				}
				else
				{
					messageIndex++;
					patternIndex++;
				}
			}
			return extractionResults;
		}

		private static bool IsMarker(string pattern, int index, out bool isIgnorableMarker )
		{
			isIgnorableMarker = false;
			if( pattern[index] == '{' && pattern.Length > index+2 && pattern[index+1]=='*' && pattern[index+2] == '}' )
			{
				isIgnorableMarker = false;
				return true;
			}
			else if( pattern[index] == '{' && pattern.Length > index+2 && pattern[index+1]=='!' && pattern[index+2] == '}' )
			{
				isIgnorableMarker = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		private static string GetStringAfterMarker(string pattern, int firstIndexAfterMarker)
		{
			string escapedString = "";
			// Stops at the next '{' or at the end of the pattern, so the delimiter is the literal
			// text between two markers.
			while( firstIndexAfterMarker<=pattern.Length-1 && !(pattern[firstIndexAfterMarker]=='{') )
			{
				escapedString = escapedString + pattern[firstIndexAfterMarker];
				firstIndexAfterMarker++;
			}
			return escapedString;
		}
	}
}
