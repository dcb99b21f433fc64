using System;

namespace TallaFen
{
	/// <summary>
	/// Helperklasse for støtte mot diverse versjonsnummer og versjons-sammenligninger.
	/// </summary>
	public class VersionNumber : IComparable
	{
		#region private members

		private int m_mainversion;
		private int m_subversion;
		private int m_detailversion;

		#endregion

		#region public properties

		/// <summary>
		/// Returns the versionnumber of this version
		/// </summary>
		public int mainver { get { return m_mainversion; } }
		/// <summary>
		/// Returns the subversion of this version
		/// </summary>
		public int subver { get { return m_subversion; } }
		/// <summary>
		/// Returns the detailed version of this version
		/// </summary>
		public int detailver { get { return m_detailversion; } }

		#endregion

		/// <summary>
		/// Overrides base class
		/// </summary>
		/// <returns>A hashcode of this object</returns>
		public override int GetHashCode()
		{
			// Packs the parts as main, then sub and detail padded to three digits: 1.2.3 gives
			// 1002003. Distinct only while sub and detail stay below 1000, and a large main part
			// makes Parse throw an overflow.
			return Int32.Parse(m_mainversion.ToString() + m_subversion.ToString().PadLeft(3,'0') + m_detailversion.ToString().PadLeft(3,'0'));
		}

		/// <summary>
		/// Overrides base class
		/// </summary>
		/// <param name="obj">Object to compare to</param>
		/// <returns>True if objects are the same version</returns>
		public override bool Equals(object obj)
		{
			// Equality rests on the packed hash, so versions equal here exactly when their packed
			// numbers match. Null is never equal.
			return (obj != null && obj.GetType() == this.GetType() && GetHashCode() == obj.GetHashCode());
		}

		/// <summary>
		/// Oppretter en egenskap ut i fra et gitt versjonsnummer i standard ASP.NET stil, dvs i formatet
		///	xx.xx.xx, hvor xx er 2 siffret nummer.
		/// </summary>
		/// <param name="v">Versjonsnummeret som skal legges til egneskapen</param>
		public VersionNumber(string v)
		{
			try
			{
				m_mainversion = Convert.ToInt32(v.Substring(0,v.IndexOf(".")));
				// The middle part lies between the first and the last dot; with a single dot its
				// length becomes -1 and Substring throws.
				m_subversion = Convert.ToInt32(v.Substring(v.IndexOf(".")+1,v.LastIndexOf(".") - v.IndexOf(".")-1));
				m_detailversion = Convert.ToInt32(v.Substring(v.LastIndexOf(".")+1));
			}
			catch(Exception e)
			{
				throw new ArgumentException("Ugyldig versjon",e);
			}
		}

		/// <summary>
		/// Denne funksjonen overskriver > operatoren og sammenligner to egenskaper med versjonsnumre.
		/// </summary>
		/// <param name="v1">Egenskap 1, til venstre for operator</param>
		/// <param name="V2">Egenskap 2, til høyre for operator</param>
		/// <returns>True hvis v1 er større enn v2, ellers false</returns>
		public static bool operator>(VersionNumber v1, VersionNumber V2)
		{
			// Both operands must be non-null: a null v1 fails on the call, and a null V2 makes
			// CompareTo throw.
			return (v1.CompareTo(V2) > 0);
		}
		/// <summary>
		/// Denne funksjonen overskriver &lt; operatoren og sammenligner to egenskaper med versjonsnumre.
		/// </summary>
		/// <param name="v1">Egenskap 1, til venstre for operator</param>
		/// <param name="V2">Egenskap 2, til høyre for operator</param>
		/// <returns>True hvis v1 er mindre enn v2, ellers false</returns>
		public static bool operator<(VersionNumber v1, VersionNumber V2)
		{
			return (v1.CompareTo(V2) < 0);
		}
		/// <summary>
		/// Denne funksjonen overskriver &gt;= operatoren og sammenligner to egenskaper med versjonsnumre.
		/// </summary>
		/// <param name="v1">Egenskap 1, til venstre for operator</param>
		/// <param name="V2">Egenskap 2, til høyre for operator</param>
		/// <returns>True hvis v1 er større enn eller lik v2, ellers false</returns>
		public static bool operator >=(VersionNumber v1, VersionNumber V2)
		{
			return (v1.CompareTo(V2) >= 0);
		}

		/// <summary>
		/// Denne funksjonen overskriver &lt;= operatoren og sammenligner to egenskaper med versjonsnumre.
		/// </summary>
		/// <param name="v1">Egenskap 1, til venstre for operator</param>
		/// <param name="V2">Egenskap 2, til høyre for operator</param>
		/// <returns>True hvis v1 er mindre enn eller lik v2, ellers false</returns>
		public static bool operator <=(VersionNumber v1, VersionNumber V2)
		{
			return (v1.CompareTo(V2) <= 0);
		}
		/// <summary>
		/// Denne funksjonen overskriver == operatoren og sammenligner to egenskaper med versjonsnumre.
		/// </summary>
		/// <param name="v1">Egenskap 1, til venstre for operator</param>
		/// <param name="V2">Egenskap 2, til høyre for operator</param>
		/// <returns>True hvis v1 er det samme som v2, ellers false</returns>
		public static bool operator ==(VersionNumber v1, VersionNumber V2)
		{
			// Nulls are handled by reference before comparing, so two nulls are equal and the
			// comparison only sees non-null operands.
			if ((object)v1 == null)
				return ((object)V2 == null);
			
			if ((object)V2 == null)
				return false;

			return (v1.CompareTo(V2) == 0);
		}
		/// <summary>
		/// Denne funksjonen overskriver != operatoren og sammenligner to egenskaper med versjonsnumre.
		/// </summary>
		/// <param name="v1">Egenskap 1, til venstre for operator</param>
		/// <param name="V2">Egenskap 2, til høyre for operator</param>
		/// <returns>True hvis v1 er munligvis forskjellig fra v2, ellers false</returns>
		public static bool operator !=(VersionNumber v1, VersionNumber V2)
		{
			// Mirrors the null handling of == so that != is always its exact negation.
			if ((object)v1 == null)
				return ((object)V2 != null);
			
			if ((object)V2 == null)
				return true;

			return (v1.CompareTo(V2) != 0);
		}
		
		/// <summary>
		/// Implementer IComparable interface
		/// </summary>
		/// <param name="obj">Det Objektet som skal sammenliknes med</param>
		/// <returns>0,-1 eller 1 som et resultat av en semmenlikning</returns>
		public int CompareTo(object obj)
		{
			if (obj is VersionNumber)
			{
				VersionNumber v = (VersionNumber)obj;
				// Compares numerically part by part, main first: 1.10.0 is greater than 1.9.0,
				// unlike a text comparison.
				if (v.mainver == this.m_mainversion)
					if (v.subver == m_subversion)
						return (this.m_detailversion.CompareTo(v.detailver));
					else
						return (this.m_subversion.CompareTo(v.subver));
				else
					return (m_mainversion.CompareTo(v.mainver));
			}
			else
				throw new ArgumentException("Object is not a VersionNumber");
		}
		/// <summary>
		/// Overrides base class ToString function.
		/// </summary>
		/// <returns>Returns the version as an string</returns>
		public override string ToString()
		{
			// Prints the parts without padding, so "01.02.03" parses back as 1.2.3 and prints as
			// "1.2.3".
			return this.m_mainversion + "." + this.m_subversion + "."	+ this.m_detailversion;
		}

	}
}
