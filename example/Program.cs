// Builds a small model, writes it to the .wlkx file named on the command line, reads it back and prints its tree.
using System;
using WelmeRen;
using static WelmeRen.RWWlkxApi;

// Every node that follows gets its ID from ids, which starts at 1. The root is therefore 1, the
// tank 2 and the pipe 3.
string file = args.Length > 0 ? args[0] : "example.wlkx";
RWInit();
var ids = new Tools.GenerateID();
IntPtr model = CreateModel(), root = CreateNode(ids.GetNextID(), "plant", NodeType.eNTCnt);
SetModelRoot(model, root);
IntPtr tank = AddChildNodeName(root, ids.GetNextID(), "tank", NodeType.eNTEnt);
// Colours are packed ARGB ints. The unchecked cast is needed because 0xFF808080 is above
// int.MaxValue and would not compile as an int constant. The tank sits at x 0 and the pipe at x 3.
Place(AddNodeGeometry(tank, CreateBox(2, 2, 3)), unchecked((int)0xFF808080), 0);
IntPtr pipe = AddChildNodeName(root, ids.GetNextID(), "pipe", NodeType.eNTEnt);
Place(AddNodeGeometry(pipe, CreateCylinder(0.2f, 5)), unchecked((int)0xFF0080FF), 3);
IntPtr design = CreatePropertyGroup("design");
AddProperty2Group(design, "DN", "100");
AddProperty2Group(design, "material", "steel");
AddProperty2Node(pipe, design);

var write = new WriteWlkxParam { m_version = 1, m_bzip = true, m_writeProperty = true };
if (!Write2Wlkx(model, file, ref write))
{
	Console.Error.WriteLine($"cannot write {file}");
	return 1;
}
// The built model is freed before reading, so the tree printed below comes only from the file.
DestroyModel(model);
// Both read flags are set because the reader drops property groups or geometry whose flag is
// false.
var read = new ReadWlkxParam { m_bReadProp = true, m_bReadGeometry = true };
model = ReadFromWlkx(file, ref read);
// m_version is passed by ref and holds the version the reader found in the file.
Console.WriteLine($"{file}, version {read.m_version}:");
Print(GetModelRoot(model), "");
DestroyModel(model);
RWDestroy();
return 0;

static void Place(IntPtr geo, int color, float x)
{
	SetGeometryColor(geo, color);
	// An identity matrix with the translation in element 12, the same layout FileTests.Move uses
	// for x, y and z in elements 12 to 14.
	SetGeometryMatrix(geo, new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, 0, 0, 1 });
}

static void Print(IntPtr node, string indent)
{
	Console.WriteLine($"{indent}{GetNodeName(node)} (id {GetNodeID(node)})");
	for (uint i = 0; i < GetGeometryCnt(node); i++)
	{
		int color = 0;
		GetGeometryColor(GetGeometry(node, i), ref color);
		Console.WriteLine($"{indent}  {GetGeometryType(GetGeometry(node, i))}, colour {color:X8}");
	}
	for (int g = 0; g < GetNodePropertyGroupNum(node); g++)
	{
		IntPtr group = GetNodePropertyGroup(node, g);
		for (uint i = 0; i < GetPropertyNum(group); i++)
		{
			string key = null, value = null;
			GetPropertyGroupKeyValue(group, i, ref key, ref value);
			Console.WriteLine($"{indent}  {GetPropertyGroupName(group)}: {key} = {value}");
		}
	}
	// Each child is printed recursively after the node's own lines, depth first, with two more
	// spaces of indent per level.
	for (uint i = 0; i < GetChildCnt(node); i++)
		Print(GetChildNode(node, i), indent + "  ");
}
