/*
 * Describes one recognized text value with its Begin/End span, pixel rectangle, a reliability
 * score starting at 100, and an analysis log. After construction, only AdjustReliability changes
 * the score.
 */
using Mivolix.OCR;

namespace Mivolix.OCR
{
	public class OcredObject
	{
		public string Value { get; set; } = string.Empty;
		public int Begin { get; set; }
		public int End { get; set; }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }

		/// <summary>
		/// Left 10 and Width 30 give Right 40.
		/// </summary>
		public int Right { get { return this.Left + this.Width; } }
		public int Bottom { get { return this.Top + this.Height; } }

		public double Reliability { get; private set; } = 100.0;
		public string AnalyzeLog { get; set; } = string.Empty;
		public string ReliabilityString { get { return $"Releability : {this.Reliability}"; } }

		/// <summary>
		/// No bounds are applied: -20 from 100 leaves 80 and logs "ReduceReliability [-20] :
		/// reason". Positive values raise the score.
		/// </summary>
		public void AdjustReliability(double changeValue, string reason)
		{
			this.Reliability += changeValue;
			this.AnalyzeLog += $"ReduceReliability [{changeValue}] : {reason}\n";
		}
		public void WriteReasonTax(string foundobj, string expression)
		{
			// Assigns rather than appends, discarding earlier reliability entries.
			this.AnalyzeLog = $"---Tax Reason : SearchPrice2()---\n";
			this.AnalyzeLog += $"[foundObj] \n{foundobj} \n[expression] \n{expression}\n";
		}

		public void ResetRectInfo()
		{
			this.Begin = 0;
			this.End = 0;
			this.Left = 0;
			this.Top = 0;
			this.Width = 0;
			this.Height = 0;
		}

		bool isSecondImageResult = false;

		public bool IsSecondImageResult
		{
			get
			{
				return isSecondImageResult;
			}

			set
			{
				isSecondImageResult = value;
			}
		}

		public OcredObject()
		{
		}
		public OcredObject(string value, int begin, int end, int left, int top, int width, int height)
		{
			this.Value = value;
			this.Begin = begin;
			this.End = end;
			this.Left = left;
			this.Top = top;
			this.Width = width;
			this.Height = height;
		}
		public OcredObject(OcredObject obj) // copy constructor
		{
			// A null source leaves every field at its default, including Reliability 100.
			if (obj != null)
			{
				this.Value = obj.Value;
				this.Begin = obj.Begin;
				this.End = obj.End;
				this.Left = obj.Left;
				this.Top = obj.Top;
				this.Width = obj.Width;
				this.Height = obj.Height;
				this.Reliability = obj.Reliability;
				this.AnalyzeLog = obj.AnalyzeLog;
				this.IsSecondImageResult = obj.IsSecondImageResult;
			}
		}

		public override bool Equals(object obj)
		{
			// Only Value is compared, so results at different positions with equal text count as
			// equal. The argument is cast directly and must be an OcredObject.
			return this.Value == ((OcredObject)obj).Value;
		}
	}
}
