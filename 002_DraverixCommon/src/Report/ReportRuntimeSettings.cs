/*
 * Carries the settings of one report run, such as parameters, groups, ordering, output format,
 * filter, title and sizing, as plain properties over private fields. It converts the whole object
 * to and from a byte array with BinaryFormatter so the settings can be stored or passed around.
 * Parameters and RuntimeGroups create an empty collection on first read, so callers can add to
 * them straight away, while RuntimeOrderByS and ColsNameInReportList stay null until assigned. The
 * constructor turns details on and chooses PDF output; every other field keeps its initializer or
 * type default.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Draverix.Common.Data;



namespace Draverix.Common.Report
{    
	/// <summary>
	/// These are the runtime settings of a report in the present context
	/// </summary>
	[Serializable]
	public class ReportRuntimeSettings
	{
		public enum runtimeTitleAlign 
		{
			Center, Left, Right
		};
		/// <summary>
		/// Name-value pair whose value is held as object, so whatever is stored in it must itself
		/// be serializable for Serialize to succeed.
		/// </summary>
		[Serializable]
		public class ReportParameterValue
		{
			public string ParameterName;
			public object ParameterValue;
		}
		/// <summary>
		/// One ordering term, pairing an expression with a sort direction.
		/// </summary>
		[Serializable]
		public class OrderByField
		{
			public string OrderByExpression;
			public SqlOrderByType OrderByType;
		}

		#region Member variables
		private ArrayList parameters;
		private ArrayList staticParameters;
		private StringCollection runtimeGroups;
		private runtimeTitleAlign runtimeTitleAlignment;
		private ArrayList runtimeOrderByS;
		private bool detailsAreVisible;
		private bool titleIsPrintable;
		private ReportOutputType outputType;
		private string chartType;
		/// <summary>
		/// Public field that ColsNameInReportList also reads and writes, so both expose the same
		/// list reference.
		/// </summary>
		public ArrayList arrColsNameInReport; 
		private bool generateBookmarks;
		private Filter filter;
		private int selectTo;
		private string title;
		#endregion // Member variables

		#region  Added default values

		private int top=0;
		private bool enableTop=false;

		private bool enableFilterInfo=false;
		private bool placeFilterInfoInHeader=true;

		private int reportWidth=595;
		private int reportHeight=841;
		private bool stretchReport = false;
		
		private bool enableOrderByFirstAxis=false;
		private bool orderAsceding=true;
		#endregion

		public ArrayList Parameters
		{
			get
			{
				// Created lazily, so a new instance, or one deserialized with a null list, still
				// returns an empty list.
				if (parameters == null)
				{
					parameters = new ArrayList();
				}
				return parameters;
			}
			set
			{
				parameters = value;
			}
		}


		public ArrayList StaticParameters
		{
			get
			{
				// Returns the Parameters list itself when it has items and null when it is empty;
				// reading it also creates an empty Parameters list through that getter.
				if (Parameters.Count > 0)
				{
					return Parameters;
				}
				else
				{
					return null;
				}
			}
		}

		public StringCollection RuntimeGroups
		{
			get
			{
				if (runtimeGroups == null)
				{
					runtimeGroups = new StringCollection();
				}
				return runtimeGroups;
			}
			set
			{
				runtimeGroups = value;
			}
		}

		public runtimeTitleAlign RuntimeTitleAlign
		{
			get
			{
				return runtimeTitleAlignment;
			}
			set
			{
				runtimeTitleAlignment = value;
			}
		}
		public ArrayList RuntimeOrderByS
		{
			get
			{
				return runtimeOrderByS;
			}
			set
			{
				runtimeOrderByS = value;
			}
		}

		public bool DetailsAreVisible
		{
			get
			{
				return detailsAreVisible;
			}
			set
			{
				detailsAreVisible = value;
			}
		}
		public bool TitleIsPrintable
		{
			get
			{
				return titleIsPrintable;
			}
			set
			{
				titleIsPrintable = value;
			}
		}
		public ReportOutputType OutputType
		{
			get
			{
				return outputType;
			}
			set
			{
				outputType = value;
			}
		}

		public string ChartType
		{
			get
			{
				return chartType;
			}
			set
			{
				chartType = value;
			}
		}
		
		public System.Collections.ArrayList ColsNameInReportList
		{
			get
			{
				return arrColsNameInReport;
			}
			set
			{
				arrColsNameInReport =value;
			}
		}
		

		public bool GenerateBookmarks
		{
			get
			{
				return generateBookmarks;
			}
			set
			{
				generateBookmarks = value;
			}
		}

		public Draverix.Common.Data.Filter Filter
		{
			get
			{
				return filter;
			}
			set
			{
				filter = value;
			}
		}

		public int SelectTo
		{
			get
			{
				return selectTo;
			}
			set
			{
				selectTo = value;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public int Top
		{
			get
			{
				return top;				
			}
			set
			{
				top=value;
			}
		}

		public bool EnableTop
		{
			get
			{
				return enableTop;
			}
			set
			{
				enableTop=value;
			}
		}

		public bool EnableFilterInfo
		{
			get
			{
				return enableFilterInfo;
			}
			set
			{
				enableFilterInfo=value;
			}
		}

		public bool PlaceFilterInfoInHeader
		{
			get
			{
				return placeFilterInfoInHeader;
			}
			set
			{
				placeFilterInfoInHeader=value;
			}
		}
		public int ReportHeight
		{
			get
			{
				return reportHeight;
			}
			set
			{
				reportHeight=value;
			}
		}
		public int ReportWidth
		{
			get
			{
				return reportWidth ;				
			}
			set
			{
				reportWidth =value;
			}
		}
		/// <summary>
		/// Backed by the stretchReport field, which defaults to false.
		/// </summary>
		public bool StretchChart
		{
			get
			{
				return stretchReport ; 				
			}
			set
			{
				stretchReport =value;
			}
		}

		public bool EnableOrderByFirstAxis
		{
			get
			{
				return enableOrderByFirstAxis;
			}
			set
			{
				enableOrderByFirstAxis=value;
			}
		}
		public bool OrderAsceding
		{
			get
			{
				return orderAsceding;
			}
			set
			{
				orderAsceding=value;
			}
		}


		/// <summary>
		/// DetailsAreVisible becomes true; rotPdf is also the zero value of ReportOutputType.
		/// </summary>
		public ReportRuntimeSettings ()
		{  
			DetailsAreVisible = true;
			OutputType = ReportOutputType.rotPdf;    
		}

		
		/// <summary>
		/// Serializes the full object graph, including parameter values and the filter, so each of
		/// them must be marked serializable or a SerializationException is thrown.
		/// </summary>
		public static byte[] Serialize (ReportRuntimeSettings settings)
		{
			//Convert the ReportRuntimeSettings object to an array of bytes

			IFormatter serializer = new BinaryFormatter();
			MemoryStream memStream = new MemoryStream ();

			serializer.Serialize(memStream, settings);
			// GetBuffer returns the stream's whole internal buffer, which can be longer than the
			// data written, so only the first Length bytes are copied into the result.
			byte [] result = new byte [memStream.Length];
			byte [] buffer = memStream.GetBuffer();
			for ( int i = 0; i < memStream.Length; i++ )
			{
				result [i] = buffer [i];
			}
			memStream.Close();
			return result;
		}
		/// <summary>
		/// Recreates a ReportRuntimeSettings object from an array of bytes
		/// </summary>
		/// <param name="bufferToDeserialize"></param>
		/// <returns></returns>
		public static ReportRuntimeSettings Deserialize (byte[] bufferToDeserialize)
		{
			IFormatter deserializer = new BinaryFormatter();
			Stream memStreamDeserialize = new MemoryStream (bufferToDeserialize);

			// The cast throws InvalidCastException when the bytes hold an object of another type,
			// so the input must be bytes produced by Serialize.
			ReportRuntimeSettings settings = (ReportRuntimeSettings)deserializer.Deserialize (memStreamDeserialize);
			memStreamDeserialize.Close();
			return settings;
		}
	}
}
