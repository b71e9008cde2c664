/*
 * Writes models to the wlkx, dat, dat2 and XML formats and checks what comes back. Model builds
 * the shared fixture that the other test classes also use. It is a container root with a moved,
 * red "pipe" entity holding a textured box, a triangle set and one property group, plus an empty
 * "valve" sibling. Comparisons use IsModelEqual, which returns IntPtr.Zero and sets type to 0 when
 * the models match. Each test writes to its own Temp path and deletes it afterwards.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;
using static WelmeRen.RWWlkxApi;

public class FileTests
{
	internal static IntPtr Model()
	{
		IntPtr model = CreateModel();
		var info = new ModelInfo { m_type = "plant", m_originalFileName = "" };
		SetModelInfo(model, ref info);
		IntPtr root = CreateNode(1, "root", NodeType.eNTCnt);
		SetModelRoot(model, root);
		IntPtr pipe = AddChildNodeName(root, 2, "pipe", NodeType.eNTEnt);
		SetNodeMatrix(pipe, Move(10, 0, 0));
		// Colour is given as RGBA floats from 0 to 1. The round-trip test reads { 1, 0, 0, 1 }
		// back as 0xFFFF0000.
		SetNodeColor(pipe, new float[] { 1, 0, 0, 1 });
		IntPtr box = AddNodeGeometry(pipe, CreateBox(1, 2, 3));
		string texture = Temp(".png");
		File.WriteAllBytes(texture, new byte[] { 1, 2, 3 });
		SetGeometryDiffuseTexture(box, texture);
		// The texture file is deleted at once, yet the round trip still returns its 3 bytes, so
		// the geometry keeps the image data rather than the path.
		File.Delete(texture);
		AddNodeGeometry(pipe, Triangle());
		AddProperty2Node2(pipe, "spec", "dn", "100");
		AddChildNodeName(root, 3, "valve", NodeType.eNTEnt);
		return model;
	}

	/// <summary>
	/// Three vertices indexed 0, 1, 2 form a single triangle.
	/// </summary>
	internal static IntPtr Triangle() =>
		CreateTriangles(3, new[] { new float3(), new float3 { x = 1 }, new float3 { y = 1 } }, null, null, 3, new ushort[] { 0, 1, 2 });
	/// <summary>
	/// An identity matrix with x, y and z in elements 12, 13 and 14.
	/// </summary>
	internal static float[] Move(float x, float y, float z) => new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1 };
	/// <summary>
	/// A GUID in the name keeps concurrently running tests from sharing a file.
	/// </summary>
	internal static string Temp(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);
	static IntPtr Pipe(IntPtr model) => FindChildNode(GetModelRoot(model), "pipe");
	/// <summary>
	/// Returns the pipe's property-group count and geometry count, which show what the read flags
	/// kept.
	/// </summary>
	static (int, uint) Counts(IntPtr model) => (GetNodePropertyGroupNum(Pipe(model)), GetGeometryCnt(Pipe(model)));

	[Fact]
	public void WlkxRoundTripHonoursFlags()
	{
		IntPtr model = Model();
		string file = Temp(".wlkx");
		var w = new WriteWlkxParam { m_version = 3, m_bzip = true, m_writeProperty = true };
		Assert.True(Write2Wlkx(model, file, ref w));
		Assert.Equal(0x1f, File.ReadAllBytes(file)[0]);
		var r = new ReadWlkxParam { m_bReadProp = true, m_bReadGeometry = true };
		IntPtr back = ReadFromWlkx(file, ref r);
		int type = -1, color = 0;
		IntPtr data = IntPtr.Zero;
		uint bytes = 0;
		// A single tuple checks four things: the models are equal, the difference code is 0, the
		// reader reports the version 3 that was written, and the model info type survives.
		Assert.Equal((IntPtr.Zero, 0, 3, "plant"), (IsModelEqual(model, back, ref type), type, r.m_version, GetModelInfo(back).m_type));
		Assert.True(GetNodeColor(Pipe(back), ref color) && GetGeometryDiffuseTexture(GetGeometry(Pipe(back), 0), ref data, ref bytes));
		Assert.Equal((unchecked((int)0xFFFF0000), 3u), (color, bytes));

		// With only geometry read, the pipe has 0 groups and both geometries. With only properties
		// read, it has 1 group and 0 geometries.
		r = new ReadWlkxParam { m_bReadGeometry = true };
		Assert.Equal((0, 2u), Counts(ReadFromWlkx(file, ref r)));
		r = new ReadWlkxParam { m_bReadProp = true };
		Assert.Equal((1, 0u), Counts(ReadFromWlkx(file, ref r)));
		// r still has m_bReadProp from the previous read and gains geometry here. The pipe shows 0
		// groups only because the file no longer holds properties.
		w.m_writeProperty = false;
		Write2Wlkx(model, file, ref w);
		r.m_bReadGeometry = true;
		Assert.Equal((0, 2u), Counts(ReadFromWlkx(file, ref r)));
		File.Delete(file);
		// A missing file yields IntPtr.Zero instead of an exception.
		Assert.Equal(IntPtr.Zero, ReadFromWlkx(file, ref r));
	}

	[Fact]
	public void DatFilesRoundTripUnderTheirOwnTag()
	{
		IntPtr model = Model();
		string dat = Temp(".dat"), dat2 = Temp(".dat2");
		int type = -1;
		Assert.True(Write2Dat(model, dat) && Write2Dat2(model, dat2));
		Assert.Equal((byte)'D', File.ReadAllBytes(dat)[0]);
		Assert.Equal(IntPtr.Zero, IsModelEqual(model, ReadFromDat(dat), ref type));
		Assert.Equal(IntPtr.Zero, IsModelEqual(model, ReadFromDat2(dat2), ref type));
		// A dat2 file is not readable as dat, so the two formats are distinct.
		Assert.Equal(IntPtr.Zero, ReadFromDat(dat2));
		File.Delete(dat);
		File.Delete(dat2);
	}

	[Fact]
	public void XmlNamesNodesAndProperties()
	{
		string file = Temp(".xml");
		Assert.True(Write2XmlMax(Model(), file));
		// The model root is the first Node under the document element, and the pipe is its first
		// Node child.
		XElement pipe = XDocument.Load(file).Root.Element("Node").Element("Node");
		Assert.Equal(("pipe", "100"), ((string)pipe.Attribute("name"), (string)pipe.Element("PropertyGroup").Element("Property").Attribute("value")));
		// An unwritable path makes the writer return false rather than throw.
		Assert.False(Write2XmlMax(Model(), "/no/such/folder/x.xml"));
		File.Delete(file);
	}
}
