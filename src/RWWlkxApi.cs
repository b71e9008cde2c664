/*
 * Declares managed bindings to the native RWWlkx.dll library, which builds, reads, writes and
 * compares a tree of nodes carrying geometries, property groups and user data. Native objects
 * cross the boundary only as IntPtr handles: the Create*, Clone* and Read* calls return them, and
 * the caller passes them back to node, geometry and property calls and to the matching Destroy*
 * call. Most members are direct extern declarations. The hand-written wrappers copy native
 * matrices into float arrays, and they hand colours and hash strings to native code through
 * short-lived unmanaged buffers. The structs fix the exact byte layouts that the native entry
 * points expect.
 */
using System;
using System.Runtime.InteropServices;


namespace WelmeRen
{
	/// <summary>
	/// Static holder for every binding; it keeps no managed state, so the native handles it returns
	/// are the only link between calls.
	/// </summary>
	public class RWWlkxApi
	{
		/// <summary>
		/// Numeric values cross the native boundary as-is, so existing numbers must not change; 11
		/// and 12 are not assigned here.
		/// </summary>
		public enum GeometryType
		{
			eRWGTInvalid = 0,
			eRWGTPrism = 1,
			eRWGTBox = 2,
			eRWGTSector = 3,
			eRWGTTorus = 4,
			eRWGTEllipsoid = 5,
			eRWGTSphericalCrown = 6,
			eRWGTCone = 7,
			eRWGTCylinder = 8,
			eRWGTSphere = 9,
			eRWGTRightCone = 10,
			eRWGTTriangle = 13,
			/// <summary>
			/// Not a real shape but the count used to size ModelTotalInfo.m_geoCnt, so it must stay
			/// above the largest real value (13) for every type to have a slot.
			/// </summary>
			eRWGTLast = 14
		};

		/// <summary>
		/// The values have gaps (fVirtualFitting is 9999), so code must compare against these
		/// members and not treat the values as a dense index.
		/// </summary>
		public enum EnFittingType
		{
			fNone = 0,
			fTee = 1,
			fFourWay = 2,
			fElbow = 3,
			fEqualCoupling = 4,
			fReducingCoupling = 5,
			fStartPoint = 6,
			fFiveWay = 7,
			fValve = 8,
			fValveWell = 9,
			fVirtualFitting = 9999
		};

		/// <summary>
		/// Members after eLTNTUnknown take implicit values 1 to 6 in declaration order, so
		/// inserting a member shifts every later value that is stored in SceNodeData.m_type.
		/// </summary>
		public enum LogicTreeNodeType
		{
			eLTNTUnknown = 0,
			eLTNTLogic,
			eLTNTPipeLine,
			eLTNTFittiing,
			eLTNTBranch,
			eLTNTSegment,    
			eLTNTModel
		}

		/// <summary>
		/// Sequential layout with Unicode strings; the marshaler builds a native copy of this
		/// struct for ReadFromWlkx.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct ReadWlkxParam
		{
			public Int32 m_version;
			/// <summary>
			/// Inline fixed buffer of 260 UTF-16 characters, not a pointer; longer folder strings
			/// are cut to fit by the marshaler.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public String m_folder;
			/// <summary>
			/// Marshalled as a single byte rather than the default four-byte BOOL.
			/// </summary>
			[MarshalAs(UnmanagedType.U1)]
			public bool  m_bReadProp;
			[MarshalAs(UnmanagedType.U1)]
			public bool m_bReadGeometry;
		}

		/// <summary>
		/// Explicit offsets pin the native layout by hand: 260 UTF-16 chars × 2 bytes = 520, so
		/// m_version sits at 520, and the 4-byte int ends at 524, where the flags begin.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
		public struct WriteWlkxParam
		{//for c#
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			[FieldOffset(0)]
			public String m_folder;
			/// <summary>
			/// Any change to the SizeConst of m_folder must move this offset and those below by
			/// twice the change.
			/// </summary>
			[FieldOffset(520)]
			public Int32 m_version;
			[FieldOffset(524)]
			public bool m_bzip;
			[FieldOffset(525)]
			public bool m_writeProperty;//is write property
		}

		/// <summary>
		/// Has no StructLayout attribute, so it uses the default sequential layout and default bool
		/// marshalling; it is passed by ref to IsModelEqual2 and IsNodeEqual2.
		/// </summary>
		public struct ModelCompareParam//for c#
		{
			public bool m_bNodeId;
			public bool m_bNodeType;
			public bool m_bNodeGuid;
			public bool m_bNodeName;
			public bool m_bNodeProperty;
			public bool m_bGeometryId;
			/// <summary>
			/// The two float tolerances are passed unchanged to the native comparison.
			/// </summary>
			public float m_primTol;
			public float m_matTol;
		}

		public enum NodeType
		{
			eNTCnt = 0,	
			eNTSeg = 1, 
			eNTEnt = 2,	
			eNTPEnt = 3,
			eNTSect = 4	
		}

		/// <summary>
		/// Every extern here binds to RWWlkx.dll by export name unless an EntryPoint is given, so
		/// renaming a C# method breaks the binding.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern bool RWInit();
		[DllImport("RWWlkx.dll")]
		public static extern void RWDestroy();

		//read/write lightweight model file
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateModel();
		[DllImport("RWWlkx.dll")]
		public static extern void DestroyModel(IntPtr model);

		/// <summary>
		/// ModelInfo holds LPWStr strings, so the marshaler builds native copies for the duration
		/// of the call.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern void SetModelInfo(IntPtr model, ref ModelInfo mi);
		[DllImport("RWWlkx.dll")]
		public static extern ModelInfo GetModelInfo(IntPtr model);

		[DllImport("RWWlkx.dll")]
		public static extern void SetModelRoot(IntPtr model, IntPtr root);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr GetModelRoot(IntPtr model);
		
		/// <summary>
		/// The ref int is both sent and read back. The IntPtr result is returned raw and never
		/// interpreted in this class.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr IsModelEqual(IntPtr model1, IntPtr model2, ref int type);
		/// <summary>
		/// Overload of IsModelEqual bound to the separate IsModelEqual2 export; it adds the
		/// comparison settings.
		/// </summary>
		[DllImport("RWWlkx.dll", EntryPoint = "IsModelEqual2")]
		public static extern IntPtr IsModelEqual(IntPtr model1, IntPtr model2, ref int type, ref ModelCompareParam param);
		[DllImport("RWWlkx.dll")]
		public static extern void RegenModelID(IntPtr model);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CloneModel(IntPtr model);

		/// <summary>
		/// WriteWlkxParam goes by ref, so the native side receives a pointer to the 526-byte-offset
		/// layout declared above.
		/// </summary>
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool Write2Wlkx(IntPtr model, string fileName, ref WriteWlkxParam wwp);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr ReadFromWlkx(string fileName, ref ReadWlkxParam para);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool Write2XmlMax(IntPtr model, string fileName);

		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool Write2Dat(IntPtr model, string fileName);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr ReadFromDat(string fileName);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool Write2Dat2(IntPtr model, string fileName);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr ReadFromDat2(string fileName);
		

		//model info
		public struct ModelInfo
		{
			/// <summary>
			/// Marshalled as a pointer to a null-terminated UTF-16 string.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public String m_type;
			public UInt32 m_unit;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string m_originalFileName;
		}

		/// <summary>
		/// Sequential totals block; m_geoCnt is an inline array of 14 ints, one per GeometryType
		/// value from eRWGTInvalid up to eRWGTTriangle.
		/// </summary>
		public struct ModelTotalInfo
		{
			public Int32 m_nodeCnt;
			public Int32 m_maxDepth;
			/// <summary>
			/// The size comes from eRWGTLast, so adding a geometry type means raising eRWGTLast to
			/// keep this array in step with the native struct.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)GeometryType.eRWGTLast)]
			public Int32[] m_geoCnt;
			public Int32 m_triPtCnt;
			public Int32 m_triCnt;
		}

		//read/write parags model file V2
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateNode(UInt32 id, String name, NodeType nt);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateSectionNode(UInt32 id, String name);
		[DllImport("RWWlkx.dll")]
		public static extern void DestroyNode(IntPtr node);
		
		[DllImport("RWWlkx.dll")]
		public static extern NodeType GetNodeType(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern void SetNodeType(IntPtr node, NodeType nt);
		/// <summary>
		/// For a string return the interop marshaler copies the native characters into a managed
		/// string and then releases the native buffer with CoTaskMemFree.
		/// </summary>
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern String GetNodeGuid(IntPtr node);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern void SetNodeGuid(IntPtr node, string guid);
		[DllImport("RWWlkx.dll")]
		public static extern UInt32 GetNodeID(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern void SetNodeID(IntPtr node, UInt32 id);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern String GetNodeName(IntPtr node);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern void SetNodeName(IntPtr node, String name);
		/// <summary>
		/// Raw export that returns a pointer to native matrix data; it is kept private so callers
		/// go through the copying wrapper below.
		/// </summary>
		[DllImport("RWWlkx.dll", EntryPoint = "GetNodeMatrix")]
		private static extern IntPtr _GetNodeMatrix(IntPtr node);
		/// <summary>
		/// Returns a managed copy of 16 floats (a 4×4 matrix) read from the native pointer through
		/// Tools.IntPtr2FloatArr.
		/// </summary>
		public static float[] GetNodeMatrix(IntPtr node)
		{
			return Tools.IntPtr2FloatArr(_GetNodeMatrix(node), 16);
		}
		[DllImport("RWWlkx.dll")]
		public static extern void SetNodeMatrix(IntPtr node, [MarshalAs(UnmanagedType.LPArray)]float[] mat);
		[DllImport("RWWlkx.dll")]
		public static extern void AppendNodeMatrix(IntPtr node, [MarshalAs(UnmanagedType.LPArray)]float[] mat);
		[DllImport("RWWlkx.dll", EntryPoint = "GetNodeColor")]
		private static extern IntPtr _GetNodeColor(IntPtr node);
	  [DllImport("RWWlkx.dll", EntryPoint = "SetNodeColor")]
		private static extern void _SetNodeColor(IntPtr node, IntPtr color);
		/// <summary>
		/// Returns false and leaves color unchanged when the node has no colour; otherwise color
		/// gets the packed 32-bit value.
		/// </summary>
		public static bool GetNodeColor(IntPtr node, ref int color)
		{
			IntPtr clr = _GetNodeColor(node);
			if (clr == IntPtr.Zero)
				return false;

			// Reads four bytes at offset 0 of the native colour, so the value has the same packing
			// that SetNodeColor writes.
			color = Marshal.ReadInt32(clr, 0);
			return true;
		}
		/// <summary>
		/// clr is read as [r, g, b, a] with components in 0..1 and must hold at least four
		/// elements. They are packed as ARGB: {1, 0.5, 0, 1} gives a = 0xFF000000, r = 0x00FF0000,
		/// g = (uint)127.5 = 127 → 0x7F00, b = 0, total 0xFFFF7F00.
		/// </summary>
		public static void SetNodeColor(IntPtr node, float[] clr)
		{
			// The cast truncates toward zero, so 0.999 × 255 becomes 254. A component above 1
			// gives a byte over 255, which carries into the next channel up once shifted.
			UInt32 a = (((UInt32)(clr[3] * 255)) << 24);
			UInt32 r = (((UInt32)(clr[0] * 255)) << 16);
			UInt32 g = (((UInt32)(clr[1] * 255)) << 8);
			UInt32 b = (((UInt32)(clr[2] * 255)));

			// Native code receives the colour through a 4-byte unmanaged buffer rather than by
			// value.
			IntPtr ptr = Marshal.AllocHGlobal(4);
			Marshal.WriteInt32(ptr, (Int32)(a | r | g | b));
			// The finally frees the buffer even if the native call throws, so native code can use
			// the pointer only while the call runs.
			try
			{
				_SetNodeColor(node, ptr);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
		}

		[DllImport("RWWlkx.dll")]
		public static extern IntPtr GetParentNode(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern void AddChildNode(IntPtr parent, IntPtr child);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr AddChildNodeName(IntPtr parent, UInt32 id, String name, NodeType nt);
		[DllImport("RWWlkx.dll")]
		public static extern UInt32 GetNodeCnt(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern UInt32 GetChildCnt(IntPtr node);
		/// <summary>
		/// index is zero-based and unsigned; GetChildCnt returns the matching count to loop
		/// against.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr GetChildNode(IntPtr node, UInt32 index);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr FindChildNode(IntPtr node, String name);
		[DllImport("RWWlkx.dll")]
		public static extern bool RemoveChildNode(IntPtr parent, IntPtr child);
		[DllImport("RWWlkx.dll")]
		public static extern void RemoveAllChildNode(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr AddNodeGeometry(IntPtr node, IntPtr geo);
		[DllImport("RWWlkx.dll")]
		public static extern UInt32 GetGeometryCnt(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr GetGeometry(IntPtr node, UInt32 index);
		[DllImport("RWWlkx.dll")]
		public static extern bool RemoveNodeGeometry(IntPtr node, IntPtr geo);
		[DllImport("RWWlkx.dll")]
		public static extern bool NodeHasGeometry(IntPtr node, bool child);
		
		[DllImport("RWWlkx.dll")]
		public static extern void AddProperty2Node(IntPtr node, IntPtr pg);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr AddProperty2Node2(IntPtr node, string grpName, string key, string value);

		[DllImport("RWWlkx.dll")]
		public static extern int GetNodePropertyGroupNum(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr GetNodePropertyGroup(IntPtr node, int index);

		[DllImport("RWWlkx.dll")]
		public static extern void RemoveNodeAllProperty(IntPtr node, bool bChild);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool RemovePropertyGroup(IntPtr node, string gn);


		//other
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr GetNodeUserData(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern void SetNodeUserData(IntPtr node, IntPtr data);

		/// <summary>
		/// Sequential three-float layout (12 bytes) shared by the sphere centre, AABB corners,
		/// triangle points and normals.
		/// </summary>
		public struct float3
		{
			public float x;
			public float y;
			public float z;
		}

		/// <summary>
		/// lb and rt are written through the refs; the bool result reports whether a box was
		/// produced, and callers should check it before using the corners.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern bool ComputeNodeAABB(IntPtr node, ref float3 lb, ref float3 rt);
		[DllImport("RWWlkx.dll")]
		public static extern void NodeGeometryConvert2Triangle(IntPtr node, bool bChild);
		[DllImport("RWWlkx.dll")]
		public static extern void MergeNode(IntPtr node);
		[DllImport("RWWlkx.dll")]
		public static extern void MergeNodeTriangle(IntPtr node, bool bChild);
		[DllImport("RWWlkx.dll")]
		public static extern void MoveTriangleMatrix2Vertex(IntPtr node, bool bChild);
		[DllImport("RWWlkx.dll")]
		public static extern void MoveTriangleVertex2Origin(IntPtr node, bool bChild);
		[DllImport("RWWlkx.dll")]
		public static extern void MoveMaterialMatrix2Geometry(IntPtr node);
		
		[DllImport("RWWlkx.dll")]
		public static extern void DestroyOtherNode(IntPtr node);

		[DllImport("RWWlkx.dll")]
		public static extern void CreateNodeGuid(IntPtr model, bool bForceCreate);

		[DllImport("RWWlkx.dll")]
		public static extern IntPtr IsNodeEqual(IntPtr n1, IntPtr n2, ref int type);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr IsNodeEqual2(IntPtr n1, IntPtr n2, ref int type, ref ModelCompareParam param);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CloneNode(IntPtr node);
		//geometry
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateBox(float l, float w, float h);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateCylinder(float r, float h);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateSphericalCrown(float r, float h);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateTorus(float br, float sr, float ang);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateSphere(float r, ref float3 center);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateSector(float sr, float br, float hi, float ang);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateEllipsoid(float a, float b);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreatePrism([MarshalAs(UnmanagedType.LPArray)]float[] arr);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateRightCone(float r, float h);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateCone([MarshalAs(UnmanagedType.LPArray)]float[] arr);
		/// <summary>
		/// ptCnt is a 16-bit count and flist holds 16-bit indices, so one triangle geometry can
		/// address at most 65535 points. flen is passed separately because a marshalled array
		/// carries no length.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CreateTriangles(UInt16 ptCnt,
			[MarshalAs(UnmanagedType.LPArray)]float3[] pts,
			[MarshalAs(UnmanagedType.LPArray)]float3[] nors,
			[MarshalAs(UnmanagedType.LPArray)]float2[] uvs, UInt32 flen,
			[MarshalAs(UnmanagedType.LPArray)]UInt16[] flist);
		//base     
		public struct float2
		{
			/// <summary>
			/// Two-float texture coordinate used for the uvs array of CreateTriangles.
			/// </summary>
			public float x;
			public float y;
		}
		[DllImport("RWWlkx.dll")]
		public static extern void DestroyGeometry(IntPtr geo);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CloneGeometry(IntPtr geo);
		[DllImport("RWWlkx.dll")]
		public static extern GeometryType GetGeometryType(IntPtr geo);
		[DllImport("RWWlkx.dll")]
		public static extern UInt32 GetGeometryId(IntPtr geo);
		[DllImport("RWWlkx.dll")]
		public static extern void SetGeometryId(IntPtr geo, UInt32 id);

		[DllImport("RWWlkx.dll", EntryPoint = "GetGeometryMatrix")]
		private static extern IntPtr _GetGeometryMatrix(IntPtr geo);
		/// <summary>
		/// Same 16-float copy as GetNodeMatrix, but for the matrix held on a geometry.
		/// </summary>
		public static float[] GetGeometryMatrix(IntPtr geo)
		{
			return Tools.IntPtr2FloatArr(_GetGeometryMatrix(geo), 16);
		}
		[DllImport("RWWlkx.dll")]
		public static extern void SetGeometryMatrix(IntPtr geo, [MarshalAs(UnmanagedType.LPArray)]float[] mat);
		[DllImport("RWWlkx.dll")]
		public static extern void AppendGeometryMatrix(IntPtr geo, [MarshalAs(UnmanagedType.LPArray)]float[] mat);

		[DllImport("RWWlkx.dll", EntryPoint = "GetGeometryColor")]
		private static extern IntPtr _GetGeometryColor(IntPtr geo);
	  [DllImport("RWWlkx.dll", EntryPoint = "SetGeometryColor")]
		private static extern void _SetGeometryColor(IntPtr geo, IntPtr clr);
		/// <summary>
		/// Mirrors GetNodeColor: returns false with clr untouched when the native pointer is null.
		/// </summary>
		public static bool GetGeometryColor(IntPtr geo, ref int clr)
		{
			IntPtr rs = _GetGeometryColor(geo);
			if (rs == IntPtr.Zero)
				return false;

			clr = Marshal.ReadInt32(rs);
			return true;
		}
		/// <summary>
		/// Unlike SetNodeColor, this takes an already-packed 32-bit value and writes it as-is into
		/// a 4-byte buffer.
		/// </summary>
		public static void SetGeometryColor(IntPtr geo, Int32 clr)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(4);
			Marshal.WriteInt32(intPtr, clr);
			_SetGeometryColor(geo, intPtr);
			// The buffer is freed right after the call, so the native side must have copied the
			// value by then.
			Marshal.FreeHGlobal(intPtr);
		}

		/// <summary>
		/// pData and bytes are filled in through the refs; this binding never copies or frees the
		/// pointed-to data.
		/// </summary>
		[DllImport("RWWlkx.dll")]
		public static extern bool GetGeometryDiffuseTexture(IntPtr geo, ref IntPtr pData, ref UInt32 bytes);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern void SetGeometryDiffuseTexture(IntPtr geo, string texture);

		[DllImport("RWWlkx.dll")]
		public static extern bool GetGeometryNormalTexture(IntPtr geo, ref bool bNormal, ref float scale, ref IntPtr pData, ref UInt32 bytes);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern void SetGeometryNormalTexture(IntPtr geo, string normalTexture, bool bNormal, float scale);

		[DllImport("RWWlkx.dll", EntryPoint = "GetGeometrySpecular")]
		private static extern IntPtr _GetGeometrySpecular(IntPtr geo);
		[DllImport("RWWlkx.dll", EntryPoint = "SetGeometrySpecular")]
		private static extern void _SetGeometrySpecular(IntPtr geo, IntPtr clr);
		/// <summary>
		/// Same null-checked 4-byte read as GetGeometryColor, applied to the specular value.
		/// </summary>
		public static bool GetGeometrySpecular(IntPtr geo, ref int clr)
		{
			IntPtr rs = _GetGeometrySpecular(geo);
			if (rs == IntPtr.Zero)
				return false;

			clr = Marshal.ReadInt32(rs);
			return true;
		}
		/// <summary>
		/// Passes the packed value through a 4-byte unmanaged buffer that is freed after the call,
		/// as in SetGeometryColor.
		/// </summary>
		public static void SetGeometrySpecular(IntPtr geo, int clr)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(4);
			Marshal.WriteInt32(intPtr, clr);
			_SetGeometrySpecular(geo, intPtr);
			Marshal.FreeHGlobal(intPtr);
		}
		//specialized
		[DllImport("RWWlkx.dll")]
		public static extern void GetBoxParams(IntPtr box, ref float l, ref float w, ref float h);
		[DllImport("RWWlkx.dll")]
		public static extern void GetCylinderParams(IntPtr cylinder, ref float r, ref float h);
		[DllImport("RWWlkx.dll")]
		public static extern void GetSphericalCrownParams(IntPtr sc, ref float r, ref float h);
		[DllImport("RWWlkx.dll")]
		public static extern void GetTorusParams(IntPtr torus, ref float br, ref float sr, ref float ang);
		[DllImport("RWWlkx.dll")]
		public static extern void GetSphereParams(IntPtr sphere, ref float r, ref float3 center);
		[DllImport("RWWlkx.dll")]
		public static extern void GetSectorParams(IntPtr sector, ref float sr, ref float br, ref float hi, ref float ang);
		[DllImport("RWWlkx.dll")]
		public static extern void GetEllipsoidParams(IntPtr ellipsoid, ref float a, ref float b);
		[DllImport("RWWlkx.dll", EntryPoint = "GetPrismParams")]
		private static extern IntPtr _GetPrismParams(IntPtr prism);
		/// <summary>
		/// Copies exactly 7 floats from the native pointer; a prism's parameters are returned as a
		/// flat array.
		/// </summary>
		public static float[] GetPrismParams(IntPtr prism)
		{
			return Tools.IntPtr2FloatArr(_GetPrismParams(prism), 7);
		}
		[DllImport("RWWlkx.dll")]
		public static extern void GetRightConeParams(IntPtr rc, ref float r, ref float h);
		[DllImport("RWWlkx.dll", EntryPoint = "GetConeParams")]
		private static extern IntPtr _GetConeParams(IntPtr cone);
		/// <summary>
		/// Copies exactly 5 floats from the native pointer, the cone's parameter array.
		/// </summary>
		public static float[] GetConeParams(IntPtr cone)
		{
			return Tools.IntPtr2FloatArr(_GetConeParams(cone), 5);
		}

		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool SetTriangleBrep(IntPtr tri, string brep);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern String GetTriangleBrep(IntPtr tri);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool SetTriangleCenterLine(IntPtr tri, string centerLine);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern String GetTriangleCenterLine(IntPtr tri);

		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreatePropertyGroup(string groupName);
		[DllImport("RWWlkx.dll")]
		public static extern void DestroyPropertyGroup(IntPtr pg);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern void AddProperty2Group(IntPtr pg, String key, String value);
		[DllImport("RWWlkx.dll")]
		public static extern IntPtr CopyPropertyGroup(IntPtr from);

		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern string GetPropertyGroupName(IntPtr pg);

		[DllImport("RWWlkx.dll")]
		public static extern UInt32 GetPropertyNum(IntPtr pg);
		/// <summary>
		/// key and value are passed by ref as Unicode strings and read back after the call.
		/// </summary>
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern void GetPropertyGroupKeyValue(IntPtr pg, UInt32 index, ref string key, ref string value);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool RemoveProperty(IntPtr pg, string key);
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern bool AlterProperty(IntPtr pg, string key, string value);

		//sce db
		[DllImport("RWWlkx.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateSceDb(string fn);
		[DllImport("RWWlkx.dll")]
		public static extern bool SaveAndFreeSceDb(IntPtr db);
		/// <summary>
		/// Private export that writes the hash string into a buffer supplied by the caller.
		/// </summary>
		[DllImport("RWWlkx.dll", EntryPoint="WriteNode2Mdl")]
		private static extern bool _WriteNode2Mdl(IntPtr db, IntPtr node, IntPtr md5);
		/// <summary>
		/// md5 is set only when the native call reports success; on failure it keeps its previous
		/// value and false is returned.
		/// </summary>
		public static bool WriteNode2Mdl(IntPtr db, IntPtr node, ref string md5)
		{
			// 128 bytes hold 64 UTF-16 characters, the same width as SceNodeData.m_md5.
			IntPtr buffer = Marshal.AllocHGlobal(128);
			bool rs = _WriteNode2Mdl(db, node, buffer);
			if (rs)
				md5 = Marshal.PtrToStringUni(buffer);

			// The buffer is released on both paths before returning; md5 already holds a managed
			// copy.
			Marshal.FreeHGlobal(buffer);

			return rs;
		}

		[DllImport("RWWlkx.dll")]
		public static extern bool WriteModel2Db(IntPtr db, IntPtr model);
		/// <summary>
		/// Explicit layout: m_id takes 64 UTF-16 chars = 128 bytes from offset 0, m_type is a
		/// 4-byte enum at 128, and m_md5 starts at 132 for another 128 bytes, so the struct spans
		/// 260 bytes.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Unicode)]
		public struct SceNodeData
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			[FieldOffset(0)]
			public string m_id;
			/// <summary>
			/// Stored as the enum's underlying int, so the LogicTreeNodeType values must match the
			/// native numbering.
			/// </summary>
			[FieldOffset(128)]
			public LogicTreeNodeType m_type;
			/// <summary>
			/// Sized like the 128-byte buffer in WriteNode2Mdl, so a hash read there fits here.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			[FieldOffset(132)]
			public string m_md5;
		};

	}
}
