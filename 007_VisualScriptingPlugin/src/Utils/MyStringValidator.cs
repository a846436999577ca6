/*
 * Checks whether text typed for a value fits one chosen kind: variable name, any string, bool,
 * integer, float or X/Y/Z vector. Configure or one of the Is* setters picks the kind, and Validate
 * tests the string against the matching regex or list of literals.
 */
using System;
using System.Text.RegularExpressions;
using VRageMath;

namespace VisualScriptingPlugin.Utils
{
	public class MyStringValidator
	{
		bool m_isString = false;
		bool m_isFloat = false;
		bool m_isInteger = false;
		bool m_isBool = false;
		bool m_isVariableName = false;
		bool m_isVector3D = false;

		/// <summary>
		/// The patterns are anchored at both ends, so the whole string must match; the float form
		/// makes every part optional, so "", "-", "3,5" and ".5" all pass.
		/// </summary>
		string m_integerPattern = "^-?\\d+$";
		string m_floatPattern = "^-?\\d*[.,]?\\d*$";
		string m_variableNamePattern = "^[\\w_]*$";
		string m_vector3DPattern;

		public MyStringValidator()
		{
			string float_no_x = "-?\\d*[.,]?\\d*";
			// Accepts text such as X:1.5 Y:-2 Z:0, with exactly one space between the parts.
			m_vector3DPattern = "^X:" + float_no_x + " Y:" + float_no_x + " Z:" + float_no_x + "$";
		}

		public bool IsVariableName
		{
			get
			{
				return m_isVariableName;
			}
			set
			{
				if (value)
				{
					ClearAllValues();
				}

				m_isVariableName = value;
			}
		}

		public bool IsBool
		{
			get
			{
				return m_isBool;
			}
			set
			{
				if (value)
				{
					ClearAllValues();
				}

				m_isBool = value;
			}
		}

		public bool IsString
		{
			get
			{
				return m_isString;
			}
			set
			{
				if (value)
				{
					ClearAllValues();
				}

				m_isString = value;
			}
		}

		public bool IsFloat
		{
			get
			{
				return m_isFloat;
			}
			set
			{
				if (value)
				{
					ClearAllValues();
				}

				m_isFloat = value;
			}
		}

		public bool IsInteger
		{
			get
			{
				return m_isInteger;
			}
			set
			{
				if (value)
				{
					ClearAllValues();
				}

				m_isInteger = value;
			}
		}

		public bool IsVector3D
		{
			get
			{
				return m_isVector3D;
			}
			set
			{
				if (value)
				{
					ClearAllValues();
				}

				m_isVector3D = value;
			}
		}

		private void ClearAllValues()
		{
			m_isString = false;
			m_isBool = false;
			m_isFloat = false;
			m_isInteger = false;
			m_isVariableName = false;
		}

		/// <summary>
		/// The flags are tested in a fixed order and the first one set decides; with none set,
		/// every string passes. Bool accepts only the six listed spellings, case-sensitively.
		/// </summary>
		public bool Validate(string str)
		{
			if (IsVariableName)
			{
				return Regex.IsMatch(str, m_variableNamePattern);
			}

			if (IsString)
			{
				return true;
			}

			if (IsBool)
			{
				return (str == "True" || str == "False" || str == "0" || str == "1" || str == "true" || str == "false");
			}

			if (IsInteger)
			{
				return Regex.IsMatch(str, m_integerPattern);
			}

			if (IsFloat)
			{
				return Regex.IsMatch(str, m_floatPattern);
			}

			if (IsVector3D)
			{
				return Regex.IsMatch(str, m_vector3DPattern);
			}

			return true;
		}
		/// <summary>
		/// Int32 and Int64 both use the integer pattern; any other type leaves the current flags as
		/// they are.
		/// </summary>
		public void Configure(Type type)
		{
			if (type == typeof(Boolean))
			{
				IsBool = true;
			}
			else if (type == typeof(Int32))
			{
				IsInteger = true;
			}
			else if (type == typeof(String))
			{
				IsString = true;
			}
			else if (type == typeof(Single))
			{
				IsFloat = true;
			}
			else if (type == typeof(Vector3D))
			{
				IsVector3D = true;
			}
			else if (type == typeof(Int64))
			{
				IsInteger = true;
			}
		}
	}
}
