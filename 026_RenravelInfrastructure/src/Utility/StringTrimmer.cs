namespace Renravel.Infrastructure.Utility
{
	using System;
	using System.Linq;
	using Common;

	/// <summary>
	/// Declares a string trimming object.
	/// </summary>
	public static class StringTrimmer
	{
		/// <summary>
		/// Trims the specified value up to the specified maximum length based off of the delimiter and trim indicator.
		/// </summary>
		public static string Trim(string input, int maxLength, char delimiter, string trimIndicator = "...", bool includeDelimiter = false, TextTrimmingLocationType trimLocationType = TextTrimmingLocationType.Center)
		{
			try
			{
				return Trim(input, maxLength, new char[] { delimiter }, trimIndicator, includeDelimiter, trimLocationType);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "trimming the specified string");
				throw;
			}
		}

		/// <summary>
		/// Trims the specified value up to the specified maximum length based off of the delimiter and trim indicator.
		/// </summary>
		public static string Trim(string input, int maxLength, char[] delimiter, string trimIndicator = "...", bool includeDelimiter = false, TextTrimmingLocationType trimLocationType = TextTrimmingLocationType.Center)
		{
			try
			{
				// A null or empty input is returned unchanged.
				if (string.IsNullOrEmpty(input))
				{
					 return input;
				}

				// Check whether no trimming is needed
				if (input.Length <= maxLength)
				{
					return input;
				}

				// Check whether all trimming is needed
				if (maxLength <= 0)
				{
					return string.Empty;
				}

				// Declarations
				var output = input;

				// Check trimming algorithm
				if (trimLocationType == TextTrimmingLocationType.Right)
				{
					// Only Right trimming accepts several delimiters; other locations with more
					// than one delimiter return the input untrimmed.
					output = TrimTheRightIfPossible(input, maxLength, trimIndicator, delimiter, includeDelimiter);
				}
				else if (delimiter.Length == 1)
				{
					output = TrimFromEdgesIfPossible(input, maxLength, trimIndicator, delimiter[0], includeDelimiter);
				}

				// Return the segmented string
				return output;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "trimming the specified string");
				throw;
			}
		}
		
		/// <summary>
		/// Trims the right side of the string when possible.
		/// </summary>
		private static string TrimTheRightIfPossible(string source, int maxLength, string trimIndicator, char[] delimiter, bool includeDelimiter = false)
		{
			// The indicator counts against the limit, and includeDelimiter reserves two more
			// characters.
			maxLength = maxLength - trimIndicator.Length;

			if (source.Length > maxLength)
			{
				if (includeDelimiter)
				{
					maxLength = maxLength - 2;
				}

				// When the remaining budget is below one, the source comes back untrimmed, even
				// though it is longer than maxLength.
				if (maxLength < 1)
				{
					return source;
				}

				// Declarations
				var partA = source.Substring(0, maxLength);
				// A delimiter just past the cut means the cut falls on a segment boundary. For
				// "a/bc/def" with limit 7 and "...", the budget is 4 and source[4] is '/', so the
				// result is "a/bc...".
				var lastChar = source[maxLength];
				string seedString;

				// Check last character delimiter
				if (delimiter.Contains(lastChar))
				{
					seedString = partA;
				}
				else
				{
					var parseIndex = partA.LastIndexOfAny(delimiter);

					if (parseIndex < 0)
					{
						// Without any delimiter in the kept part, this is a hard cut at the
						// budget.
						return partA + trimIndicator;
					}

					var delimiterMatch = partA[parseIndex];

					// Declarations
					seedString = partA.Substring(0, parseIndex);

					if (includeDelimiter)
					{
						seedString += delimiterMatch.ToString();
					}
				}

				return seedString + trimIndicator;
			}

			return source;
		}

		/// <summary>
		/// Segments the given string down to a reasonable length based off the delimiter, max length, and trim indicator.
		/// </summary>
		private static string TrimFromEdgesIfPossible(string source, int maxLength, string trimIndicator, char delimiter, bool includeDelimiter = false)
		{
			// Declarations
			var parsedNames = source.Split(delimiter);
			// Segments are taken alternately from the front and the back. The first segment that
			// overflows stops the loop, even if a shorter one would still fit.
			var lastIndex = parsedNames.Length - 1;
			var firstIndex = 0;
			var buffer = string.Empty;
			var leftQueue = new System.Collections.Generic.List<string>();
			var rightQueue = new System.Collections.Generic.List<string>();
			maxLength = maxLength - trimIndicator.Length;

			if (includeDelimiter)
			{
				maxLength = maxLength - 2;
			}

			// Parse the source as we alternate from the beginning to the end combining the buffer and 
			// queues, and enqueuing the results
			for (int count = 0; ; count++)
			{
				// Get the current item from front or end of the array
				var index = (count % 2 == 0) ? firstIndex : lastIndex;
				var queue = (count % 2 == 0) ? leftQueue : rightQueue;
				var result = parsedNames[index];
				
				// Every segment is counted together with one trailing delimiter. All segments plus
				// delimiters exceed the input length, which is above the budget, so the loop
				// always breaks before the indices cross.
				buffer += result + delimiter.ToString();

				// Check for early exit
				if (buffer.Length > maxLength)
				{
					break;
				}

				queue.Add(result);

				// Increment or Decrement
				if (count % 2 == 0)
				{
					firstIndex++;
				}
				else
				{
					lastIndex--;
				}
			}

			// If no results were parsed
			if (leftQueue.Count == 0 && rightQueue.Count == 0)
			{
				// Empty when even the first segment does not fit.
				return string.Empty;
			}

			// Flip the right queue results
			rightQueue.Reverse();

			// Concatenate and return the queues
			return (leftQueue.Aggregate(string.Empty, (x, y) => (x + delimiter.ToString() + y)).TrimStart(delimiter) + (includeDelimiter ? new string(delimiter, 1) : string.Empty) + trimIndicator + (includeDelimiter ? new string(delimiter, 1) : string.Empty) + rightQueue.Aggregate(string.Empty, (x, y) => (x + delimiter.ToString() + y)).TrimStart(delimiter));
		}
	}
}
