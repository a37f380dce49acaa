using System;
using System.Globalization;
using UnityEngine;
using Xunit;

public class DrawInformationTests
{
	[Fact]
	public void ALineMadeByToStringParsesBackToTheSameStroke()
	{
		Vector2[] points = { new Vector2(0.1f, 0.25f), new Vector2(0.333333f, 0.9f), new Vector2(0.5f, 0.05f) };
		DrawInformation info = new DrawInformation(points, 3, 0.0275f, new Color32(230, 40, 40, 255), PenState.PEN_TYPE.MARKER);
		info.SourceClient = "127.0.0.3";

		DrawInformation parsed = new DrawInformation(info.ToString());

		Assert.Equal(3, parsed.AmountPoints);
		Assert.Equal(points, parsed.Positions);
		Assert.Equal(0.0275f, parsed.PenRadius);
		Assert.Equal(info.PaintColor, parsed.PaintColor);
		Assert.Equal("127.0.0.3", parsed.SourceClient);
		Assert.Equal(PenState.PEN_TYPE.MARKER, parsed.PenType);
	}

	[Fact]
	public void ALineWhosePointCountDoesNotMatchItsDataIsRefused()
	{
		Assert.Throws<FormatException>(() => new DrawInformation("0;3;0.02;255;0;0;255;127.0.0.1;5;0.1;0.1;0.2;0.2;"));
	}

	[Fact]
	public void ALineReadsAndWritesTheSameOnADeviceWithADecimalComma()
	{
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try
		{
			DrawInformation info = new DrawInformation("0;2;0.012;230;40;40;255;credits;5;0.26;0.58;0.26;0.78;");
			Assert.Equal(0.012f, info.PenRadius);
			Assert.Equal(new Vector2(0.26f, 0.78f), info.Positions[1]);
			Assert.Equal("0;2;0.012;230;40;40;255;credits;5;0.26;0.58;0.26;0.78;", info.ToString());
		}
		finally
		{
			CultureInfo.CurrentCulture = before;
		}
	}
}
