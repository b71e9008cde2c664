/*
 * Exercises geometry creation and parameters, appearance settings, triangle-only data, node
 * geometry lists and property groups directly in memory. The fields a to d are a shared scratch
 * buffer. Each step calls a Get…Params method into them, then Is checks the type and the leading
 * values and destroys the geometry. Geometries are freed through Is, DestroyGeometry, or
 * DestroyNode on the node that holds them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using static WelmeRen.RWWlkxApi;
using static WelmeRen.RWWlkxApi.GeometryType;

public class GeometryTests
{
	/// <summary>
	/// The values stay from earlier steps, so Is compares only as many as the current primitive
	/// has.
	/// </summary>
	float a, b, c, d;

	void Is(IntPtr geo, GeometryType type, params float[] want)
	{
		Assert.Equal(type, GetGeometryType(geo));
		// The slice takes the first want.Length values. For prism and cone want is empty, so only
		// the type is checked there.
		Assert.Equal(want, new[] { a, b, c, d }[..want.Length]);
		DestroyGeometry(geo);
	}

	[Fact]
	public void PrimitivesKeepTypeAndParameters()
	{
		IntPtr g = CreateCylinder(1, 2); GetCylinderParams(g, ref a, ref b); Is(g, eRWGTCylinder, 1, 2);
		g = CreateSphericalCrown(3, 4); GetSphericalCrownParams(g, ref a, ref b); Is(g, eRWGTSphericalCrown, 3, 4);
		g = CreateTorus(5, 1, 90); GetTorusParams(g, ref a, ref b, ref c); Is(g, eRWGTTorus, 5, 1, 90);
		g = CreateSector(1, 2, 3, 45); GetSectorParams(g, ref a, ref b, ref c, ref d); Is(g, eRWGTSector, 1, 2, 3, 45);
		g = CreateEllipsoid(6, 7); GetEllipsoidParams(g, ref a, ref b); Is(g, eRWGTEllipsoid, 6, 7);
		g = CreateRightCone(8, 9); GetRightConeParams(g, ref a, ref b); Is(g, eRWGTRightCone, 8, 9);
		var center = new float3 { x = 1, y = 2, z = 3 };
		// center is zeroed before the read, so the following assertion proves GetSphereParams
		// wrote it back.
		g = CreateSphere(4, ref center); center = new float3(); GetSphereParams(g, ref a, ref center);
		Assert.Equal((1f, 2f, 3f), (center.x, center.y, center.z)); Is(g, eRWGTSphere, 4);
		// Prism and cone take parameter arrays of 7 and 5 floats, and the getters return the same
		// arrays.
		float[] prism = { 1, 2, 3, 4, 5, 6, 7 }, cone = { 1, 2, 3, 4, 5 };
		g = CreatePrism(prism); Assert.Equal(prism, GetPrismParams(g)); Is(g, eRWGTPrism);
		g = CreateCone(cone); Assert.Equal(cone, GetConeParams(g)); Is(g, eRWGTCone);

		IntPtr box = CreateBox(1, 2, 3);
		SetGeometryId(box, 9);
		g = CloneGeometry(box);
		// The source box is destroyed before the clone is inspected, which shows the clone keeps
		// its own ID and parameters.
		DestroyGeometry(box);
		Assert.Equal(9u, GetGeometryId(g));
		GetBoxParams(g, ref a, ref b, ref c); Is(g, eRWGTBox, 1, 2, 3);
	}

	[Fact]
	public void AppearanceIsKeptAndRemoved()
	{
		IntPtr g = CreateBox(1, 1, 1), data = IntPtr.Zero;
		int color = 0;
		uint bytes = 0;
		bool normal = false;
		float scale = 0;
		// A new box has no matrix (null), and the colour and specular getters return false until
		// set.
		Assert.False(GetGeometryMatrix(g) != null || GetGeometryColor(g, ref color) || GetGeometrySpecular(g, ref color));
		SetGeometryMatrix(g, FileTests.Move(1, 2, 3));
		// Appending a second move of (1, 2, 3) to the first gives (2, 4, 6), so appended
		// translations add up.
		AppendGeometryMatrix(g, FileTests.Move(1, 2, 3));
		Assert.Equal(FileTests.Move(2, 4, 6), GetGeometryMatrix(g));
		SetGeometryColor(g, 0x1122);
		SetGeometrySpecular(g, 0x55);
		Assert.True(GetGeometryColor(g, ref color) && color == 0x1122 && GetGeometrySpecular(g, ref color) && color == 0x55);

		string file = FileTests.Temp(".png");
		File.WriteAllBytes(file, new byte[] { 7, 8, 9 });
		SetGeometryDiffuseTexture(g, file);
		SetGeometryNormalTexture(g, file, true, 0.5f);
		Assert.True(GetGeometryDiffuseTexture(g, ref data, ref bytes));
		// The returned pointer gives the raw file bytes: index 2 is 9, and for the normal texture
		// the first byte is 7.
		Assert.Equal((3u, 9), (bytes, Marshal.ReadByte(data, 2)));
		Assert.True(GetGeometryNormalTexture(g, ref normal, ref scale, ref data, ref bytes));
		Assert.Equal((true, 0.5f, 7), (normal, scale, Marshal.ReadByte(data)));
		// An empty path clears the diffuse texture, after which its getter returns false.
		SetGeometryDiffuseTexture(g, "");
		Assert.False(GetGeometryDiffuseTexture(g, ref data, ref bytes));
		File.Delete(file);
		DestroyGeometry(g);
	}

	[Fact]
	public void TriangleSetKeepsBrepAndCenterLine()
	{
		IntPtr tri = FileTests.Triangle();
		Assert.Equal(eRWGTTriangle, GetGeometryType(tri));
		Assert.True(SetTriangleBrep(tri, "brep") && SetTriangleCenterLine(tri, "line"));
		Assert.Equal(("brep", "line"), (GetTriangleBrep(tri), GetTriangleCenterLine(tri)));
		IntPtr box = CreateBox(1, 1, 1);
		// Brep and centre-line strings are accepted only on triangle geometry; a box makes both
		// setters return false.
		Assert.False(SetTriangleBrep(box, "x") || SetTriangleCenterLine(box, "x"));
		DestroyGeometry(box);
		DestroyGeometry(tri);
	}

	[Fact]
	public void NodeHoldsAndRemovesGeometry()
	{
		IntPtr root = CreateNode(1, "root", NodeType.eNTCnt);
		IntPtr child = AddChildNodeName(root, 2, "child", NodeType.eNTEnt);
		IntPtr box = CreateBox(1, 1, 1), stray = CreateBox(1, 1, 1);
		Assert.Equal(box, AddNodeGeometry(child, box));
		// AddNodeGeometry returns the geometry it was given, and an index past the end returns
		// IntPtr.Zero.
		Assert.Equal((1u, box, IntPtr.Zero), (GetGeometryCnt(child), GetGeometry(child, 0), GetGeometry(child, 1)));
		Assert.False(NodeHasGeometry(root, false));
		// With false only the node's own geometry counts; with true the child's box is found too.
		Assert.True(NodeHasGeometry(root, true));
		// Removing a geometry the node does not hold returns false. stray was never attached, so
		// it is destroyed separately.
		Assert.False(RemoveNodeGeometry(child, stray));
		Assert.True(RemoveNodeGeometry(child, box));
		Assert.False(NodeHasGeometry(root, true));
		DestroyGeometry(stray);
		DestroyNode(root);
	}

	[Fact]
	public void PropertyGroupEditsAndDeepCopy()
	{
		IntPtr pg = CreatePropertyGroup("pipe");
		AddProperty2Group(pg, "dn", "100");
		AddProperty2Group(pg, "pn", "16");
		IntPtr copy = CopyPropertyGroup(pg);
		// The copy is deep: changing and removing entries in it leaves pg with both of its
		// properties.
		Assert.True(AlterProperty(copy, "dn", "200") && RemoveProperty(copy, "pn"));
		// Altering or removing an unknown key returns false.
		Assert.False(AlterProperty(copy, "x", "1") || RemoveProperty(copy, "x"));
		string key = null, value = null;
		// Index 1 is "pn", the second entry added, so entries keep insertion order.
		GetPropertyGroupKeyValue(pg, 1, ref key, ref value);
		Assert.Equal(("pipe", 2u, "pn", "16"), (GetPropertyGroupName(pg), GetPropertyNum(pg), key, value));
		GetPropertyGroupKeyValue(copy, 0, ref key, ref value);
		Assert.Equal((1u, "dn", "200"), (GetPropertyNum(copy), key, value));
		DestroyPropertyGroup(copy);
		DestroyPropertyGroup(pg);
	}

	[Fact]
	public void NodePropertiesAreGroupedAndRemoved()
	{
		IntPtr root = CreateNode(1, "root", NodeType.eNTCnt);
		IntPtr child = AddChildNodeName(root, 2, "child", NodeType.eNTEnt);
		IntPtr pg = AddProperty2Node2(root, "g", "a", "1");
		// Adding to an existing group name returns that same group instead of creating a new one.
		Assert.Equal(pg, AddProperty2Node2(root, "g", "b", "2"));
		AddProperty2Node(root, CreatePropertyGroup("h"));
		Assert.Equal((2, pg, 2u), (GetNodePropertyGroupNum(root), GetNodePropertyGroup(root, 0), GetPropertyNum(pg)));
		// Groups are removed by name, and a second removal of "h" finds nothing and returns false.
		Assert.True(RemovePropertyGroup(root, "h"));
		Assert.False(RemovePropertyGroup(root, "h"));
		AddProperty2Node2(child, "g", "c", "3");
		// false clears only the node's own groups; the true call below also clears the child's.
		RemoveNodeAllProperty(root, false);
		Assert.Equal((0, 1), (GetNodePropertyGroupNum(root), GetNodePropertyGroupNum(child)));
		RemoveNodeAllProperty(root, true);
		Assert.Equal(0, GetNodePropertyGroupNum(child));
		DestroyNode(root);
	}
}
