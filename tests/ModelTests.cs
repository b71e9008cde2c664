/*
 * Covers whole-model and node operations: comparison, ID and GUID regeneration, bounding boxes,
 * mesh conversion and the scene database. The comparison calls return IntPtr.Zero when equal,
 * otherwise the differing node from the first argument, with a difference code in type. Tree
 * builds a fixed hierarchy whose world bounding box is Want. MeshOperationsKeepTheBox rechecks
 * Want after each conversion, merge and matrix move, so each step must keep world-space extents
 * unchanged.
 */
using System;
using System.IO;
using Xunit;
using static WelmeRen.RWWlkxApi;

public class ModelTests
{
	[Fact]
	public void CloneComparesEqualUntilANameDiffers()
	{
		IntPtr model = FileTests.Model(), clone = CloneModel(model);
		int type = -1;
		Assert.Equal((IntPtr.Zero, 0), (IsModelEqual(model, clone, ref type), type));
		SetNodeName(FindChildNode(GetModelRoot(clone), "pipe"), "other");
		// The returned pointer is the pipe of the first model, not the renamed node in the clone.
		Assert.Equal((FindChildNode(GetModelRoot(model), "pipe"), 5), (IsModelEqual(model, clone, ref type), type));
		// These flags do not include the name, so the rename is not reported.
		var p = new ModelCompareParam { m_bNodeId = true, m_bNodeType = true, m_bNodeGuid = true, m_bNodeProperty = true, m_bGeometryId = true };
		Assert.Equal((IntPtr.Zero, 0), (IsModelEqual(model, clone, ref type, ref p), type));
	}

	[Fact]
	public void MatrixToleranceDecidesEquality()
	{
		IntPtr a = CreateNode(1, "a", NodeType.eNTEnt), b = CloneNode(a);
		SetNodeMatrix(b, FileTests.Move(0.01f, 0, 0));
		var p = new ModelCompareParam { m_matTol = 0.1f };
		int type = -1;
		Assert.Equal(IntPtr.Zero, IsNodeEqual2(a, b, ref type, ref p));
		p.m_matTol = 0;
		// The 0.01 offset passes at tolerance 0.1 but not at 0. IsNodeEqual without a parameter
		// also flags it.
		Assert.Equal((a, 7), (IsNodeEqual2(a, b, ref type, ref p), type));
		Assert.Equal(a, IsNodeEqual(a, b, ref type));
	}

	[Fact]
	public void IdsFollowPreOrderAndGuidsStayUnlessForced()
	{
		IntPtr model = FileTests.Model(), root = GetModelRoot(model), pipe = GetChildNode(root, 0);
		IntPtr inner = AddChildNodeName(pipe, 0, "inner", NodeType.eNTEnt);
		RegenModelID(model);
		// IDs are renumbered in pre-order: root 1, pipe 2, inner 3 (under pipe) and valve 4. The
		// pipe's second geometry gets geometry ID 2.
		Assert.Equal((3u, 4u, 2u), (GetNodeID(inner), GetNodeID(GetChildNode(root, 1)), GetGeometryId(GetGeometry(pipe, 1))));
		SetNodeGuid(pipe, "mine");
		// With false, an existing GUID such as "mine" is kept and empty ones are filled in
		// lowercase 8-4-4-4-12 hex. With true, every GUID is replaced.
		CreateNodeGuid(model, false);
		Assert.Equal("mine", GetNodeGuid(pipe));
		Assert.Matches("^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", GetNodeGuid(root));
		CreateNodeGuid(model, true);
		Assert.NotEqual("mine", GetNodeGuid(pipe));
	}

	/// <summary>
	/// Traced from Tree. The node shifts x by 10, so the 2-unit box lifted 1 in z spans x 9..11, y
	/// -1..1, z 0..2. The radius-1 sphere at (0, 3, 4) under the child's z+1 spans x 9..11, y 2..4,
	/// z 4..6. The cylinder lies within this union.
	/// </summary>
	static readonly float[] Want = { 9, -1, 0, 11, 4, 6 };

	static IntPtr Tree()
	{
		IntPtr node = CreateNode(1, "n", NodeType.eNTEnt), child = AddChildNodeName(node, 2, "c", NodeType.eNTEnt);
		SetNodeMatrix(node, FileTests.Move(10, 0, 0));
		SetGeometryMatrix(AddNodeGeometry(node, CreateBox(2, 2, 2)), FileTests.Move(0, 0, 1));
		AddNodeGeometry(node, CreateCylinder(0.5f, 1));
		SetNodeMatrix(child, FileTests.Move(0, 0, 1));
		var center = new float3 { y = 3, z = 4 };
		AddNodeGeometry(child, CreateSphere(1, ref center));
		return node;
	}

	static float[] Box(IntPtr node)
	{
		float3 lo = default, hi = default;
		Assert.True(ComputeNodeAABB(node, ref lo, ref hi));
		return new[] { lo.x, lo.y, lo.z, hi.x, hi.y, hi.z };
	}

	[Fact]
	public void AabbAndDestroyOtherNode()
	{
		IntPtr node = Tree(), empty = AddChildNodeName(node, 3, "empty", NodeType.eNTEnt);
		float3 lo = default, hi = default;
		Assert.Equal(Want, Box(node));
		// A node with no geometry has no box, and the call returns false.
		Assert.False(ComputeNodeAABB(empty, ref lo, ref hi));
		DestroyOtherNode(node);
		// After DestroyOtherNode only "c", the child with geometry, remains; "empty" is gone.
		Assert.Equal((1u, "c"), (GetChildCnt(node), GetNodeName(GetChildNode(node, 0))));
	}

	[Fact]
	public void MeshOperationsKeepTheBox()
	{
		IntPtr node = Tree(), child = GetChildNode(node, 0);
		// With false only the node's own geometry becomes triangles, and the child's sphere stays;
		// true converts descendants too.
		NodeGeometryConvert2Triangle(node, false);
		Assert.Equal((GeometryType.eRWGTTriangle, GeometryType.eRWGTSphere), (GetGeometryType(GetGeometry(node, 0)), GetGeometryType(GetGeometry(child, 0))));
		NodeGeometryConvert2Triangle(node, true);
		Assert.Equal(GeometryType.eRWGTTriangle, GetGeometryType(GetGeometry(child, 0)));
		Assert.Equal(Want, Box(node));
		// The geometry matrix is baked into the vertices, which leaves the matrix null.
		MoveTriangleMatrix2Vertex(node, false);
		Assert.Null(GetGeometryMatrix(GetGeometry(node, 0)));
		Assert.Equal(Want, Box(node));
		MoveTriangleVertex2Origin(node, true);
		// Moving the vertices to the origin puts the sphere's former centre (0, 3, 4) into the
		// matrix translation.
		Assert.Equal(new float[] { 0, 3, 4 }, GetGeometryMatrix(GetGeometry(child, 0))[12..15]);
		Assert.Equal(Want, Box(node));
		MergeNodeTriangle(node, true);
		Assert.Equal(1u, GetGeometryCnt(node));
		Assert.Equal(Want, Box(node));
		// MergeNode folds the child into the node, leaving no children and two geometries: the
		// merged set plus the child's sphere.
		MergeNode(node);
		Assert.Equal((0u, 2u), (GetChildCnt(node), GetGeometryCnt(node)));
		Assert.Equal(Want, Box(node));
	}

	[Fact]
	public void SceneDbStoresNodesUnderTheirMd5()
	{
		string file = FileTests.Temp(".db"), md5 = null, same = null, other = null;
		IntPtr db = CreateSceDb(file), model = FileTests.Model(), pipe = FindChildNode(GetModelRoot(model), "pipe");
		Assert.True(WriteNode2Mdl(db, pipe, ref md5) && WriteNode2Mdl(db, CloneNode(pipe), ref same));
		SetNodeName(pipe, "x");
		WriteNode2Mdl(db, pipe, ref other);
		Assert.Matches("^[0-9a-f]{32}$", md5);
		// The hash is 32 lowercase hex characters and depends on content: a clone gives the same
		// hash, and a renamed node gives a different one.
		Assert.Equal(md5, same);
		Assert.NotEqual(md5, other);
		Assert.True(WriteModel2Db(db, model) && SaveAndFreeSceDb(db));
		// SaveAndFreeSceDb produces a SQLite database file.
		Assert.StartsWith("SQLite format 3", File.ReadAllText(file));
		Assert.Equal(IntPtr.Zero, CreateSceDb("/no/such/folder/x.db"));
		File.Delete(file);
	}
}
