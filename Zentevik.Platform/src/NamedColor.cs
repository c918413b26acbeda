/*
 * Pairs a Color with a name and a Guid identity, and treats two instances as equal only when all
 * three match.
 */
using System;
using System.Drawing;
namespace Zentevik.Platform
{
	[Serializable]
	public class NamedColor
	{
		/// <summary>
		/// This initializer runs before every constructor, so the two Color constructors give each
		/// instance a fresh Guid, and two objects built from the same color and name still compare
		/// unequal.
		/// </summary>
		private readonly Guid _id = Guid.NewGuid();
		private string _name = string.Empty;
		private Color _color = Color.Transparent;
		public NamedColor(Guid id)
		{
			_id = id;
		}
		public NamedColor(Color color)
		{
			_color = color;
		}
		public NamedColor(Color color, string name)
		{
			_color = color;
			_name = name;
		}
		public Guid Id => _id;
		public string Name {
			get {
				return _name;
			}
			set {
				_name = value;
			}
		}
		public Color Color {
			get {
				return _color;
			}
			set {
				_color = value;
			}
		}
		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
			{
				return false;
			}
			NamedColor namedColor = (NamedColor)obj;
			if (Color == namedColor.Color && StringHelper.IsEqual(Name, namedColor.Name) && object.Equals((object)Id, (object)namedColor.Id))
			{
				return true;
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Only the Id is hashed, so the hash stays stable when Name or Color is changed.
			return _id.GetHashCode();
		}
		public static bool operator ==(NamedColor x, NamedColor y)
		{
			// The object casts compare references and avoid recursing into this operator.
			if ((object)x == (object)y)
			{
				return true;
			}
			if ((object)x == null || (object)y == null)
			{
				return false;
			}
			return x.Equals((object)y);
		}
		public static bool operator !=(NamedColor x, NamedColor y)
		{
			return !(x == y);
		}
		public override string ToString()
		{
			// Empty unless a name was set.
			return Name;
		}
	}
}
