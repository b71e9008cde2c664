/*
 * Checks the in-memory node and model API: model info and root, building and searching a node
 * tree, moving and removing children, node matrices, colour packing, and the GenerateID counter.
 * Nodes are created standalone with explicit IDs, and each test frees what it built with
 * DestroyNode or DestroyModel.
 */
using System;
using WelmeRen;
using Xunit;
using static WelmeRen.RWWlkxApi;
using static WelmeRen.RWWlkxApi.NodeType;

public class NodeTests
{
	[Fact]
	public void InitAndDestroy()
	{
		Assert.True(RWInit());
		RWDestroy();
	}

	[Fact]
	public void ModelKeepsInfoAndRoot()
	{
		IntPtr model = CreateModel();
		// A new model has no root until SetModelRoot.
		Assert.Equal(IntPtr.Zero, GetModelRoot(model));
		var info = new ModelInfo { m_type = "plant", m_unit = 3, m_originalFileName = "a.dgn" };
		SetModelInfo(model, ref info);
		IntPtr root = CreateNode(1, "root", eNTCnt);
		SetModelRoot(model, root);
		ModelInfo back = GetModelInfo(model);
		Assert.Equal(("plant", 3u, "a.dgn"), (back.m_type, back.m_unit, back.m_originalFileName));
		Assert.Equal(root, GetModelRoot(model));
		DestroyModel(model);
	}

	[Fact]
	public void NodeTreeIsBuiltSearchedAndPruned()
	{
		IntPtr root = CreateNode(1, "root", eNTCnt);
		IntPtr a = AddChildNodeName(root, 2, "a", eNTEnt);
		IntPtr sect = CreateSectionNode(3, "s");
		AddChildNode(a, sect);
		Assert.Equal(eNTSect, GetNodeType(sect));
		SetNodeType(sect, eNTSeg);
		SetNodeID(sect, 7);
		SetNodeName(sect, "sec");
		// A new node's GUID is an empty string, not null.
		Assert.Equal("", GetNodeGuid(sect));
		SetNodeGuid(sect, "g-1");
		Assert.Equal((eNTSeg, 7u, "sec", "g-1"), (GetNodeType(sect), GetNodeID(sect), GetNodeName(sect), GetNodeGuid(sect)));
		SetNodeUserData(sect, (IntPtr)42);
		Assert.Equal((IntPtr)42, GetNodeUserData(sect));

		// GetNodeCnt counts the root and all descendants (3), while GetChildCnt counts direct
		// children only. FindChildNode reaches the grandchild but never matches the node it starts
		// from.
		Assert.Equal((3u, 1u, a, sect), (GetNodeCnt(root), GetChildCnt(root), GetParentNode(sect), FindChildNode(root, "sec")));
		Assert.Equal(IntPtr.Zero, FindChildNode(sect, "sec"));
		Assert.Equal(IntPtr.Zero, GetParentNode(root));
		// Adding a node that already has a parent moves it, so a ends with no children.
		AddChildNode(root, sect);
		Assert.Equal((0u, 2u, sect, IntPtr.Zero), (GetChildCnt(a), GetChildCnt(root), GetChildNode(root, 1), GetChildNode(root, 2)));

		// RemoveChildNode returns false when the node is not a direct child.
		Assert.False(RemoveChildNode(a, sect));
		Assert.True(RemoveChildNode(root, sect));
		DestroyNode(a);
		// Destroying a also detaches it from root.
		Assert.Equal(0u, GetChildCnt(root));
		AddChildNodeName(root, 4, "b", eNTEnt);
		AddChildNodeName(root, 5, "c", eNTEnt);
		RemoveAllChildNode(root);
		// RemoveAllChildNode leaves only the root itself.
		Assert.Equal(1u, GetNodeCnt(root));
		DestroyNode(root);
	}

	[Fact]
	public void NodeMatrixIsSetAppendedAndAbsentAsNull()
	{
		IntPtr node = CreateNode(1, "n", eNTEnt);
		Assert.Null(GetNodeMatrix(node));
		SetNodeMatrix(node, new float[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 1 });
		AppendNodeMatrix(node, FileTests.Move(5, 6, 7));
		// The result keeps the scale of 2 and the translation (5, 6, 7) unscaled, not (10, 12,
		// 14), so the appended move applies after the existing matrix.
		Assert.Equal(new float[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 5, 6, 7, 1 }, GetNodeMatrix(node));
		// Passing null clears the matrix.
		SetNodeMatrix(node, null);
		Assert.Null(GetNodeMatrix(node));
		DestroyNode(node);
	}

	[Fact]
	public void NodeColorIsPackedAsArgb()
	{
		IntPtr node = CreateNode(1, "n", eNTEnt);
		int color = 0;
		Assert.False(GetNodeColor(node, ref color));
		SetNodeColor(node, new float[] { 1, 0.5f, 0, 1 });
		Assert.True(GetNodeColor(node, ref color));
		// RGBA floats become ARGB bytes by truncation: A 1 gives FF, R 1 gives FF, G 0.5 gives
		// 127.5 and so 7F, B 0 gives 00.
		Assert.Equal(unchecked((int)0xFFFF7F00), color);
		DestroyNode(node);
	}

	[Fact]
	public void GenerateIdStartsAtOneAndResets()
	{
		var ids = new Tools.GenerateID();
		Assert.Equal((1u, 2u), (ids.GetNextID(), ids.GetNextID()));
		// Reset makes the sequence start again at 1.
		ids.Reset();
		Assert.Equal(1u, ids.GetNextID());
	}
}
