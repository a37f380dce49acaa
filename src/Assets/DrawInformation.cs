/*
 * Converts one stroke of pen input to and from a semicolon-separated text line: a protocol
 * version, point count, radius, RGBA color, source client, pen type, then x and y for each point.
 * ToString writes that layout with invariant culture, and the string constructor reads it back in
 * the same order and checks the point count against the fields left.
 */
using UnityEngine;
using System.Globalization;
using System.Text;

public class DrawInformation {

	private const string LINE_SPLIT_STRING = ";";
	private const char LINE_SPLIT_CHAR = ';';
	/// <summary>
	/// Written as the first field; the parsing constructor skips it without checking it.
	/// </summary>
	private const int PROTOCOL_VERSION = 0;

	public Vector2[] Positions { get; set; }
	public int AmountPoints { get; set; }
	public float PenRadius { get; set; }
	public Color32 PaintColor { get; set; }
	public string SourceClient { get; set; }
	public PenState.PEN_TYPE PenType{ get; set; }

	public DrawInformation(string serializedObject) {
		string[] dataSplit = serializedObject.Split(LINE_SPLIT_CHAR);

		// Starts at 1 to step over the protocol version field.
		int splitIndex = 1;

		this.AmountPoints = int.Parse (dataSplit [splitIndex++]);
		this.PenRadius = float.Parse(dataSplit [splitIndex++], CultureInfo.InvariantCulture);
		this.PaintColor = new Color32(byte.Parse(dataSplit [splitIndex++]), byte.Parse(dataSplit [splitIndex++]), byte.Parse(dataSplit [splitIndex++]), byte.Parse(dataSplit [splitIndex++]));
		this.SourceClient = dataSplit [splitIndex++];
		this.PenType = (PenState.PEN_TYPE)int.Parse(dataSplit[splitIndex++]);

		// ToString ends every field with a separator, so Split leaves one empty field at the end:
		// for 3 points remainingFields is 7, and 7 / 2 = 3 passes the check.
		int remainingFields = dataSplit.Length - splitIndex;
		if (this.AmountPoints < 0 || this.AmountPoints > remainingFields / 2) {
			throw new System.FormatException("Point count does not match the serialized data");
		}

		// Fills exactly AmountPoints entries, so after the check above every index read here
		// exists.
		this.Positions = new Vector2[this.AmountPoints];
		for (int i = 0; i < this.AmountPoints; i++) {
			this.Positions[i].x = float.Parse(dataSplit [splitIndex++], CultureInfo.InvariantCulture);
			this.Positions[i].y = float.Parse(dataSplit [splitIndex++], CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Stores the given array itself, so changes the caller makes to it later show in this object;
	/// only the first amountValidPoints entries are serialized.
	/// </summary>
	public DrawInformation(Vector2[] Positions, int amountValidPoints, float radius, Color32 color, PenState.PEN_TYPE type) {
		this.Positions = Positions;
		this.AmountPoints = amountValidPoints;
		this.PenRadius = radius;
		this.PaintColor = color;
		this.PenType = type;
	}

	override public string ToString() {
		StringBuilder sb = new StringBuilder(500);

		// Field order here must match the read order in the parsing constructor.
		sb.Append (PROTOCOL_VERSION);
		sb.Append (LINE_SPLIT_STRING);

		sb.Append (AmountPoints);
		sb.Append (LINE_SPLIT_STRING);

		sb.Append (PenRadius.ToString(CultureInfo.InvariantCulture));
		sb.Append (LINE_SPLIT_STRING);

		sb.Append (PaintColor.r);
		sb.Append (LINE_SPLIT_STRING);
		sb.Append (PaintColor.g);
		sb.Append (LINE_SPLIT_STRING);
		sb.Append (PaintColor.b);
		sb.Append (LINE_SPLIT_STRING);
		sb.Append (PaintColor.a);
		sb.Append (LINE_SPLIT_STRING);

		sb.Append (SourceClient);
		sb.Append (LINE_SPLIT_STRING);

		sb.Append ((int)PenType);
		sb.Append (LINE_SPLIT_STRING);

		// Writes only the first AmountPoints positions, so a larger Positions array is allowed.
		for (int i = 0; i < AmountPoints; i++) {
			sb.Append (Positions[i].x.ToString(CultureInfo.InvariantCulture));
			sb.Append (LINE_SPLIT_STRING);
			sb.Append (Positions[i].y.ToString(CultureInfo.InvariantCulture));
			sb.Append (LINE_SPLIT_STRING);
		}

		return sb.ToString ();
	}
}
