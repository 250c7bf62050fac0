using System;

using Draverix.SystemFrameworks.Web.Util;


namespace Draverix.SystemFrameworks
{
	public class Validate
	{
		private Validate()
		{
		}

		/// <summary>
		/// Zero counts as a missing id and negative values pass; the exception is
		/// ArgumentNullException even though id is an int.
		/// </summary>
		public static void IdNotNull(string message,int id)
		{
			if(id == 0)
			{
				throw new ArgumentNullException(message);
			}
		}

		public static void IdNotNull(int id)
		{
			IdNotNull("Id is null",id);
		}

			/// <summary>
			/// Verifica daca argumentul e diferit de-a null. Daca este null va arunca exceptia
			/// ArgumentNullException
			/// </summary>
			/// <param name="arg"></param>
		public static void NotNull(object arg)
		{
			// This resolves to NotNull(params object[]), so the text is checked as a second value
			// and the default message applies.
			NotNull(new object[] { arg, "Null argument" });
		}
		/// <summary>
		/// Verifica daca argumentul e diferit de-a null. Daca este null va arunca exceptia
		/// ArgumentNullException
		/// </summary>
		/// <param name="arg"></param>
		/// <param name="message"></param>
		public static void NotNull(string message,object arg)
		{
			NotNull(message,new object[] { arg } );
		}

		/// <summary>
		/// Verifica daca argumentele sunt diferite de-a null. Daca unul dintre argumente sunt null va arunca exceptia
		/// ArgumentNullException
		/// </summary>
		/// <param name="args"></param>
		/// <param name="message"></param>
		public static void NotNull(string message, params object[] args)
		{
			if(args == null)
			{
				throw (new System.ArgumentNullException("Null argument"));
			}
			// Throws on the first null; every element gets the same message.
			for(int i = 0 ; i < args.GetLength(0) ; i++)
			{
				if(args[i] == null)
				{
					throw (new System.ArgumentNullException(message));
				}
			}
		}
		/// <summary>
		/// Verifica argumentele. Daca unul este null arunca exceptia ArgumentNullException
		/// </summary>
		/// <param name="args"></param>
		public static void NotNull(params object[] args)
		{
			NotNull("Null argument", args);
		}


		public static void NotNullAndNotEmpty(string arg)
		{
			// A one-element string array binds to the params string[] overload.
			NotNullAndNotEmpty(new string [] { arg });
		}

		public static void NotNullAndNotEmpty(string message,string arg)
		{
			// An object array binds to the (string, params object[]) overload, so the message is
			// kept.
			NotNullAndNotEmpty(message,new object[] { arg });
		}

		public static void NotNullAndNotEmpty(params string[] args)
		{
			NotNullAndNotEmpty("Null or empty argument",(object[])args);
		}

		public static void NotNullAndNotEmpty(string message,params object[] args)
		{
			if(args == null)
			{
				throw (new System.ArgumentNullException("Null argument"));
			}
			for(int i = 0 ; i < args.GetLength(0) ; i++)
			{
				// A null element throws ArgumentNullException with the default message; only an
				// empty ToString() result gets the given message.
				NotNull(args[i]);
				
				if(String.IsNullOrEmpty(args[i].ToString()))
				{
					throw (new System.ArgumentException(message));
				}
			}
		}

	}
}
