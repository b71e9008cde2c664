// Stand-in for RWWlkx.dll, the native 3D model library that src/RWWlkxApi.cs calls: a small replacement written
// from its callers, not that library. It links zlib (files), SQLite (scene database) and libcrypto (MD5, GUIDs).
#include <zlib.h>
#include <sqlite3.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <algorithm>
#include <codecvt>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <locale>
#include <string>
#include <type_traits>
#include <vector>

typedef char16_t C; typedef std::u16string S; typedef int B; typedef std::vector<float> V;

struct G { int type = 0; unsigned id = 0; float p[7] = {}; V m, pts, nrm, uv; std::vector<int> c, sp;
  std::vector<char> dif, nor; int bn = 0; float ns = 1; std::vector<uint16_t> idx; S brep, cl; };
struct P { S name; std::vector<std::pair<S, S>> kv; };
struct N { unsigned id = 0; S name, guid; int type = 0; V m; std::vector<int> c; N* parent = nullptr;
  std::vector<N*> kids; std::vector<G*> geos; std::vector<P*> props; void* user = nullptr;
  ~N() { for (N* k : kids) delete k; for (G* g : geos) delete g; for (P* p : props) delete p; } };
struct M { S type, orig; uint32_t unit = 0; N* root = nullptr; };
struct MI { C* type; uint32_t unit; C* orig; };
struct RP { int version; C folder[260]; unsigned char prop, geo; };
struct WP { C folder[260]; int version; unsigned char zip, prop; };
struct CP { B id, type, guid, name, prop, gid; float primTol, matTol; };

static S str(const C* s) { return s ? S(s) : S(); }
static C* dup(const S& s) { C* r = (C*)malloc((s.size() + 1) * 2); memcpy(r, s.c_str(), (s.size() + 1) * 2); return r; }
static std::string u8(const S& u) { return std::wstring_convert<std::codecvt_utf8_utf16<C>, C>().to_bytes(u); }
template<class T> static T* get(std::vector<T>& v) { return v.empty() ? nullptr : v.data(); }
template<class T> static void set(std::vector<T>& v, const T* p, int n) { if (p) v.assign(p, p + n); else v.clear(); }

// Matrices: 16 floats, row-major, row vectors (p' = p x M); none stands for the identity.
static const float I[16] = {1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1};
static const float* mat(const V& m) { return m.empty() ? I : m.data(); }
static V mul(const float* a, const float* b) {
  V r(16);
  for (int i = 0; i < 16; i++) for (int k = 0; k < 4; k++) r[i] += a[i / 4 * 4 + k] * b[k * 4 + i % 4];
  return r;
}
static void xf(const float* m, float* p, bool point = true) {
  float q[3];
  for (int j = 0; j < 3; j++) q[j] = p[0] * m[j] + p[1] * m[4 + j] + p[2] * m[8 + j] + (point ? m[12 + j] : 0);
  memcpy(p, q, sizeof q);
}

template<class F> static void walk(N* n, F f) { f(n); for (size_t i = 0; i < n->kids.size(); i++) walk(n->kids[i], f); }
template<class F> static void each(N* n, B child, F f) { if (child) walk(n, f); else f(n); }
static bool has(N* n, bool child) {
  return !n->geos.empty() || (child && std::any_of(n->kids.begin(), n->kids.end(), [](N* k) { return has(k, true); }));
}
template<class T> static bool drop(std::vector<T*>& v, T* x) {
  auto i = std::find(v.begin(), v.end(), x);
  if (i == v.end()) return false;
  v.erase(i); delete x; return true;
}
static void detach(N* n) { if (n->parent) { auto& v = n->parent->kids; v.erase(std::find(v.begin(), v.end(), n)); n->parent = nullptr; } }
static N* clone(N* n) {
  N* c = new N(*n); c->parent = nullptr;
  for (N*& k : c->kids) { k = clone(k); k->parent = c; }
  for (G*& g : c->geos) g = new G(*g);
  for (P*& p : c->props) p = new P(*p);
  return c;
}

// The file layout: one routine per object serves both the writer (W) and the reader (R).
struct W { std::string s; bool prop = true, geo = true; static const bool rd = false;
  void raw(const void* p, size_t n) { s.append((const char*)p, n); }
  template<class T> void operator()(T& x) {
    if constexpr (std::is_trivially_copyable_v<T>) raw(&x, sizeof x);
    else { uint32_t n = x.size(); raw(&n, 4); raw(x.data(), n * sizeof x[0]); } } };
struct R { const char *p, *e; bool prop = true, geo = true; static const bool rd = true;
  void raw(void* d, size_t n) { if (n <= size_t(e - p)) { memcpy(d, p, n); p += n; } }
  template<class T> void operator()(T& x) {
    if constexpr (std::is_trivially_copyable_v<T>) raw(&x, sizeof x);
    else { uint32_t n = 0; raw(&n, 4); if (n * sizeof x[0] > size_t(e - p)) n = 0; x.resize(n); raw(x.data(), n * sizeof x[0]); } } };

template<class A> void io(A& a, G* g) {
  a(g->type); a(g->id); a(g->p); a(g->m); a(g->c); a(g->sp); a(g->dif); a(g->nor); a(g->bn); a(g->ns);
  a(g->pts); a(g->nrm); a(g->uv); a(g->idx); a(g->brep); a(g->cl);
}
template<class A> void io(A& a, P* p) {
  a(p->name); uint32_t n = p->kv.size(); a(n);
  for (uint32_t i = 0; i < n; i++) { if (A::rd) p->kv.emplace_back(); a(p->kv[i].first); a(p->kv[i].second); }
}
template<class A, class T> void list(A& a, std::vector<T*>& v, bool keep, uint32_t k) {
  a(k);
  for (uint32_t i = 0; i < k; i++) {
    T* x = A::rd ? new T : v[i]; io(a, x);
    if (A::rd) { if (keep) v.push_back(x); else delete x; }
  }
}
template<class A> void io(A& a, N* n) {
  a(n->id); a(n->name); a(n->guid); a(n->type); a(n->m); a(n->c);
  list(a, n->props, a.prop, a.prop ? n->props.size() : 0);
  list(a, n->geos, a.geo, n->geos.size());
  list(a, n->kids, true, n->kids.size());
  for (N* k : n->kids) k->parent = n;
}
static bool save(M* m, const C* fn, const char* tag, int ver, bool prop, bool zip) {
  W w; w.prop = prop; w.raw(tag, 4); w(ver); w(m->type); w(m->unit); w(m->orig);
  uint8_t root = m->root != nullptr; w(root);
  if (root) io(w, m->root);
  gzFile f = gzopen(u8(str(fn)).c_str(), zip ? "wb" : "wbT");
  if (!f) return false;
  bool ok = gzwrite(f, w.s.data(), w.s.size()) == (int)w.s.size();
  return gzclose(f) == Z_OK && ok;
}
static M* load(const C* fn, const char* tag, RP* rp) {
  gzFile f = gzopen(u8(str(fn)).c_str(), "rb");
  if (!f) return nullptr;
  std::string s; char b[65536]; int n;
  while ((n = gzread(f, b, sizeof b)) > 0) s.append(b, n);
  gzclose(f);
  if (s.size() < 4 || s.compare(0, 4, tag)) return nullptr;
  R r{s.data() + 4, s.data() + s.size()};
  if (rp) { r.prop = rp->prop; r.geo = rp->geo; }
  M* m = new M; int ver = 0; uint8_t root = 0;
  r(ver); r(m->type); r(m->unit); r(m->orig); r(root);
  if (root) io(r, m->root = new N);
  if (rp) rp->version = ver;
  return m;
}

// Each primitive stands for its box in its own frame: a = {min x, y, z, max x, y, z}.
static bool bounds(G* g, float* a) {
  const float* p = g->p;
  auto sym = [&](float cx, float cy, float cz, float rx, float ry, float rz) {
    float t[6] = {cx - rx, cy - ry, cz - rz, cx + rx, cy + ry, cz + rz}; memcpy(a, t, sizeof t); };
  auto two = [&](float ax, float ay, float bx, float by, float ox, float oy, float h) {
    float t[6] = {std::min(-ax, ox - bx), std::min(-ay, oy - by), 0, std::max(ax, ox + bx), std::max(ay, oy + by), h};
    memcpy(a, t, sizeof t); };
  switch (g->type) {
  case 1: two(p[0] / 2, p[1] / 2, p[2] / 2, p[3] / 2, p[5], p[6], p[4]); return true;
  case 2: sym(0, 0, p[2] / 2, p[0] / 2, p[1] / 2, p[2] / 2); return true;
  case 3: { float r = std::max(p[0], p[1]); sym(0, 0, p[2] / 2, r, r, p[2] / 2); return true; }
  case 4: sym(0, 0, 0, p[0] + p[1], p[0] + p[1], p[1]); return true;
  case 5: sym(0, 0, 0, p[0], p[0], p[1]); return true;
  case 6: case 8: case 10: sym(0, 0, p[1] / 2, p[0], p[0], p[1] / 2); return true;
  case 7: two(p[0], p[0], p[1], p[1], p[3], p[4], p[2]); return true;
  case 9: sym(p[1], p[2], p[3], p[0], p[0], p[0]); return true;
  case 13:
    if (g->pts.size() < 3) return false;
    for (int j = 0; j < 3; j++) a[j] = INFINITY, a[3 + j] = -INFINITY;
    for (size_t i = 0; i + 2 < g->pts.size(); i += 3)
      for (int j = 0; j < 3; j++) a[j] = std::min(a[j], g->pts[i + j]), a[3 + j] = std::max(a[3 + j], g->pts[i + j]);
    return true;
  }
  return false;
}
static void corner(const float* a, int c, float* q) { for (int j = 0; j < 3; j++) q[j] = a[(c >> j & 1) * 3 + j]; }
static void bake(G* g) {
  if (g->type != 13 || g->m.empty()) return;
  for (size_t i = 0; i + 2 < g->pts.size(); i += 3) xf(g->m.data(), &g->pts[i]);
  for (size_t i = 0; i + 2 < g->nrm.size(); i += 3) xf(g->m.data(), &g->nrm[i], false);
  g->m.clear();
}
static void gather(N* to, N* k, const float* acc) {
  V m = mul(mat(k->m), acc);
  for (G* g : k->geos) { g->m = mul(mat(g->m), m.data()); to->geos.push_back(g); }
  k->geos.clear();
  for (N* c : k->kids) gather(to, c, m.data());
}
static N* cmp(N* a, N* b, int* t, const CP& c) {
  auto near = [](const float* x, const float* y, size_t n, float tol) { for (size_t i = 0; i < n; i++) if (std::fabs(x[i] - y[i]) > tol) return false; return true; };
  auto peq = [](P* x, P* y) { return x->name == y->name && x->kv == y->kv; };
  int k = a->kids.size() != b->kids.size() ? 1 : c.id && a->id != b->id ? 2 : c.type && a->type != b->type ? 3
    : c.guid && a->guid != b->guid ? 4 : c.name && a->name != b->name ? 5
    : c.prop && !std::equal(a->props.begin(), a->props.end(), b->props.begin(), b->props.end(), peq) ? 6
    : !near(mat(a->m), mat(b->m), 16, c.matTol) ? 7 : a->geos.size() != b->geos.size() ? 8 : 0;
  for (size_t i = 0; !k && i < a->geos.size(); i++) {
    G *g = a->geos[i], *h = b->geos[i];
    k = c.gid && g->id != h->id ? 9 : g->type != h->type || !near(g->p, h->p, 7, c.primTol) || g->pts.size() != h->pts.size()
      || !near(g->pts.data(), h->pts.data(), g->pts.size(), c.primTol) || !near(mat(g->m), mat(h->m), 16, c.matTol) ? 10 : 0;
  }
  *t = k;
  if (k) return a;
  for (size_t i = 0; i < a->kids.size(); i++) if (N* r = cmp(a->kids[i], b->kids[i], t, c)) return r;
  return nullptr;
}
static void attr(std::string& o, const char* k, const std::string& v) {
  o += std::string(" ") + k + "=\"";
  for (char c : v) { const char* e = c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : c == '"' ? "&quot;" : nullptr; if (e) o += e; else o += c; }
  o += '"';
}
static std::string nums(const float* p, size_t n) {
  std::string r; char b[32];
  for (size_t i = 0; i < n; i++) { snprintf(b, sizeof b, i ? " %g" : "%g", p[i]); r += b; }
  return r;
}
static void xml(std::string& o, N* n) {
  o += "<Node"; attr(o, "id", std::to_string(n->id)); attr(o, "name", u8(n->name)); attr(o, "guid", u8(n->guid));
  attr(o, "type", std::to_string(n->type));
  if (!n->m.empty()) attr(o, "matrix", nums(n->m.data(), 16));
  if (!n->c.empty()) attr(o, "color", std::to_string((uint32_t)n->c[0]));
  o += ">\n";
  for (G* g : n->geos) { o += "<Geometry"; attr(o, "type", std::to_string(g->type)); attr(o, "id", std::to_string(g->id)); attr(o, "params", nums(g->p, 7)); o += "/>\n"; }
  for (P* p : n->props) {
    o += "<PropertyGroup"; attr(o, "name", u8(p->name)); o += ">\n";
    for (auto& kv : p->kv) { o += "<Property"; attr(o, "key", u8(kv.first)); attr(o, "value", u8(kv.second)); o += "/>\n"; }
    o += "</PropertyGroup>\n";
  }
  for (N* k : n->kids) xml(o, k);
  o += "</Node>\n";
}
static void tex(std::vector<char>& v, const C* fn) {
  v.clear();
  FILE* f = fopen(u8(str(fn)).c_str(), "rb");
  if (!f) return;
  char b[65536]; size_t n;
  while ((n = fread(b, 1, sizeof b, f)) > 0) v.insert(v.end(), b, b + n);
  fclose(f);
}
template<class F> static bool run(sqlite3* db, const char* sql, F bind) {
  sqlite3_stmt* st = nullptr;
  bool ok = sqlite3_prepare_v2(db, sql, -1, &st, nullptr) == SQLITE_OK && bind(st) && sqlite3_step(st) == SQLITE_DONE;
  sqlite3_finalize(st);
  return ok;
}
static G* mk(int type, const float* p, int n) { G* g = new G; g->type = type; memcpy(g->p, p, n * sizeof(float)); return g; }
static void out(const G* g, float* a, float* b, float* c = nullptr, float* d = nullptr) {
  float* o[4] = {a, b, c, d};
  for (int i = 0; i < 4; i++) if (o[i]) *o[i] = g->p[i];
}

extern "C" {
B RWInit() { return 1; }
void RWDestroy() {}

M* CreateModel() { return new M; }
void DestroyModel(M* m) { delete m->root; delete m; }
void SetModelInfo(M* m, MI* mi) { m->type = str(mi->type); m->unit = mi->unit; m->orig = str(mi->orig); }
MI GetModelInfo(M* m) { return {dup(m->type), m->unit, dup(m->orig)}; }
void SetModelRoot(M* m, N* root) { m->root = root; }
N* GetModelRoot(M* m) { return m->root; }

N* CreateNode(unsigned id, const C* name, int nt) { N* n = new N; n->id = id; n->name = str(name); n->type = nt; return n; }
N* CreateSectionNode(unsigned id, const C* name) { return CreateNode(id, name, 4); }
void DestroyNode(N* n) { detach(n); delete n; }
int GetNodeType(N* n) { return n->type; }
void SetNodeType(N* n, int nt) { n->type = nt; }
C* GetNodeGuid(N* n) { return dup(n->guid); }
void SetNodeGuid(N* n, const C* guid) { n->guid = str(guid); }
unsigned GetNodeID(N* n) { return n->id; }
void SetNodeID(N* n, unsigned id) { n->id = id; }
C* GetNodeName(N* n) { return dup(n->name); }
void SetNodeName(N* n, const C* name) { n->name = str(name); }
float* GetNodeMatrix(N* n) { return get(n->m); }
void SetNodeMatrix(N* n, const float* m) { set(n->m, m, 16); }
void AppendNodeMatrix(N* n, const float* m) { if (m) n->m = mul(mat(n->m), m); }
int* GetNodeColor(N* n) { return get(n->c); }
void SetNodeColor(N* n, const int* c) { set(n->c, c, 1); }
N* GetParentNode(N* n) { return n->parent; }
void AddChildNode(N* parent, N* child) { detach(child); child->parent = parent; parent->kids.push_back(child); }
N* AddChildNodeName(N* parent, unsigned id, const C* name, int nt) { N* n = CreateNode(id, name, nt); AddChildNode(parent, n); return n; }
unsigned GetNodeCnt(N* n) { unsigned c = 0; walk(n, [&](N*) { c++; }); return c; }
unsigned GetChildCnt(N* n) { return n->kids.size(); }
N* GetChildNode(N* n, unsigned i) { return i < n->kids.size() ? n->kids[i] : nullptr; }
N* FindChildNode(N* n, const C* name) {
  N* r = nullptr; S s = str(name);
  walk(n, [&](N* k) { if (!r && k != n && k->name == s) r = k; });
  return r;
}
B RemoveChildNode(N* parent, N* child) { return drop(parent->kids, child); }
void RemoveAllChildNode(N* n) { for (N* k : n->kids) delete k; n->kids.clear(); }
void* GetNodeUserData(N* n) { return n->user; }
void SetNodeUserData(N* n, void* d) { n->user = d; }

G* CreateBox(float l, float w, float h) { float p[] = {l, w, h}; return mk(2, p, 3); }
G* CreateCylinder(float r, float h) { float p[] = {r, h}; return mk(8, p, 2); }
G* CreateSphericalCrown(float r, float h) { float p[] = {r, h}; return mk(6, p, 2); }
G* CreateTorus(float br, float sr, float ang) { float p[] = {br, sr, ang}; return mk(4, p, 3); }
G* CreateSphere(float r, const float* c) { float p[] = {r, c[0], c[1], c[2]}; return mk(9, p, 4); }
G* CreateSector(float sr, float br, float hi, float ang) { float p[] = {sr, br, hi, ang}; return mk(3, p, 4); }
G* CreateEllipsoid(float a, float b) { float p[] = {a, b}; return mk(5, p, 2); }
G* CreatePrism(const float* p) { return mk(1, p, 7); }
G* CreateRightCone(float r, float h) { float p[] = {r, h}; return mk(10, p, 2); }
G* CreateCone(const float* p) { return mk(7, p, 5); }
G* CreateTriangles(uint16_t n, const float* pts, const float* nrm, const float* uv, uint32_t flen, const uint16_t* f) {
  G* g = new G; g->type = 13; set(g->pts, pts, n * 3);
  set(g->nrm, nrm, n * 3); set(g->uv, uv, n * 2); set(g->idx, f, flen);
  return g;
}
void DestroyGeometry(G* g) { delete g; }
G* CloneGeometry(G* g) { return new G(*g); }
int GetGeometryType(G* g) { return g->type; }
unsigned GetGeometryId(G* g) { return g->id; }
void SetGeometryId(G* g, unsigned id) { g->id = id; }
float* GetGeometryMatrix(G* g) { return get(g->m); }
void SetGeometryMatrix(G* g, const float* m) { set(g->m, m, 16); }
void AppendGeometryMatrix(G* g, const float* m) { if (m) g->m = mul(mat(g->m), m); }
int* GetGeometryColor(G* g) { return get(g->c); }
void SetGeometryColor(G* g, const int* c) { set(g->c, c, 1); }
int* GetGeometrySpecular(G* g) { return get(g->sp); }
void SetGeometrySpecular(G* g, const int* c) { set(g->sp, c, 1); }
B GetGeometryDiffuseTexture(G* g, void** data, uint32_t* bytes) {
  if (g->dif.empty()) return 0;
  *data = g->dif.data(); *bytes = g->dif.size(); return 1;
}
void SetGeometryDiffuseTexture(G* g, const C* fn) { tex(g->dif, fn); }
B GetGeometryNormalTexture(G* g, B* bNormal, float* scale, void** data, uint32_t* bytes) {
  if (g->nor.empty()) return 0;
  *bNormal = g->bn; *scale = g->ns; *data = g->nor.data(); *bytes = g->nor.size(); return 1;
}
void SetGeometryNormalTexture(G* g, const C* fn, B bNormal, float scale) { tex(g->nor, fn); g->bn = bNormal; g->ns = scale; }
void GetBoxParams(G* g, float* l, float* w, float* h) { out(g, l, w, h); }
void GetCylinderParams(G* g, float* r, float* h) { out(g, r, h); }
void GetSphericalCrownParams(G* g, float* r, float* h) { out(g, r, h); }
void GetTorusParams(G* g, float* br, float* sr, float* ang) { out(g, br, sr, ang); }
void GetSphereParams(G* g, float* r, float* c) { out(g, r, c, c + 1, c + 2); }
void GetSectorParams(G* g, float* sr, float* br, float* hi, float* ang) { out(g, sr, br, hi, ang); }
void GetEllipsoidParams(G* g, float* a, float* b) { out(g, a, b); }
float* GetPrismParams(G* g) { return g->p; }
void GetRightConeParams(G* g, float* r, float* h) { out(g, r, h); }
float* GetConeParams(G* g) { return g->p; }
B SetTriangleBrep(G* g, const C* s) { if (g->type != 13) return 0; g->brep = str(s); return 1; }
C* GetTriangleBrep(G* g) { return dup(g->brep); }
B SetTriangleCenterLine(G* g, const C* s) { if (g->type != 13) return 0; g->cl = str(s); return 1; }
C* GetTriangleCenterLine(G* g) { return dup(g->cl); }

G* AddNodeGeometry(N* n, G* g) { n->geos.push_back(g); return g; }
unsigned GetGeometryCnt(N* n) { return n->geos.size(); }
G* GetGeometry(N* n, unsigned i) { return i < n->geos.size() ? n->geos[i] : nullptr; }
B RemoveNodeGeometry(N* n, G* g) { return drop(n->geos, g); }
B NodeHasGeometry(N* n, B child) { return has(n, child); }

P* CreatePropertyGroup(const C* name) { P* p = new P; p->name = str(name); return p; }
void DestroyPropertyGroup(P* p) { delete p; }
void AddProperty2Group(P* p, const C* k, const C* v) { p->kv.emplace_back(str(k), str(v)); }
P* CopyPropertyGroup(P* p) { return new P(*p); }
C* GetPropertyGroupName(P* p) { return dup(p->name); }
unsigned GetPropertyNum(P* p) { return p->kv.size(); }
void GetPropertyGroupKeyValue(P* p, unsigned i, C** k, C** v) {
  if (i >= p->kv.size()) return;
  free(*k); *k = dup(p->kv[i].first); free(*v); *v = dup(p->kv[i].second);
}
static std::pair<S, S>* find(P* p, const C* k) {
  for (auto& kv : p->kv) if (kv.first == str(k)) return &kv;
  return nullptr;
}
B RemoveProperty(P* p, const C* k) { auto* kv = find(p, k); if (kv) p->kv.erase(p->kv.begin() + (kv - p->kv.data())); return kv != nullptr; }
B AlterProperty(P* p, const C* k, const C* v) { auto* kv = find(p, k); if (kv) kv->second = str(v); return kv != nullptr; }
void AddProperty2Node(N* n, P* p) { n->props.push_back(p); }
P* AddProperty2Node2(N* n, const C* grp, const C* k, const C* v) {
  P* p = nullptr;
  for (P* q : n->props) if (!p && q->name == str(grp)) p = q;
  if (!p) n->props.push_back(p = CreatePropertyGroup(grp));
  AddProperty2Group(p, k, v);
  return p;
}
int GetNodePropertyGroupNum(N* n) { return n->props.size(); }
P* GetNodePropertyGroup(N* n, int i) { return i >= 0 && i < (int)n->props.size() ? n->props[i] : nullptr; }
void RemoveNodeAllProperty(N* n, B child) { each(n, child, [](N* k) { for (P* p : k->props) delete p; k->props.clear(); }); }
B RemovePropertyGroup(N* n, const C* name) {
  for (P* p : n->props) if (p->name == str(name)) return drop(n->props, p);
  return 0;
}

B Write2Wlkx(M* m, const C* fn, WP* w) { return save(m, fn, "WLKX", w->version, w->prop, w->zip); }
M* ReadFromWlkx(const C* fn, RP* rp) { return load(fn, "WLKX", rp); }
B Write2Dat(M* m, const C* fn) { return save(m, fn, "DAT1", 0, true, false); }
M* ReadFromDat(const C* fn) { return load(fn, "DAT1", nullptr); }
B Write2Dat2(M* m, const C* fn) { return save(m, fn, "DAT2", 0, true, true); }
M* ReadFromDat2(const C* fn) { return load(fn, "DAT2", nullptr); }
B Write2XmlMax(M* m, const C* fn) {
  std::string o = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Model";
  attr(o, "type", u8(m->type)); attr(o, "unit", std::to_string(m->unit)); attr(o, "originalFileName", u8(m->orig));
  o += ">\n";
  if (m->root) xml(o, m->root);
  o += "</Model>\n";
  FILE* f = fopen(u8(str(fn)).c_str(), "wb");
  if (!f) return 0;
  bool ok = fwrite(o.data(), 1, o.size(), f) == o.size();
  return fclose(f) == 0 && ok;
}

N* IsNodeEqual2(N* a, N* b, int* t, CP* c) { return cmp(a, b, t, *c); }
N* IsNodeEqual(N* a, N* b, int* t) { CP c = {1, 1, 1, 1, 1, 1, 0, 0}; return cmp(a, b, t, c); }
N* IsModelEqual(M* a, M* b, int* t) { return IsNodeEqual(a->root, b->root, t); }
N* IsModelEqual2(M* a, M* b, int* t, CP* c) { return cmp(a->root, b->root, t, *c); }
N* CloneNode(N* n) { return clone(n); }
M* CloneModel(M* m) { M* c = new M(*m); if (c->root) c->root = clone(c->root); return c; }
void RegenModelID(M* m) {
  unsigned ni = 0, gi = 0;
  if (m->root) walk(m->root, [&](N* k) { k->id = ++ni; for (G* g : k->geos) g->id = ++gi; });
}
void CreateNodeGuid(M* m, B force) {
  if (m->root) walk(m->root, [&](N* k) {
    if (!k->guid.empty() && !force) return;
    unsigned char r[16]; char b[40]; int o = 0;
    RAND_bytes(r, sizeof r);
    for (int i = 0; i < 16; i++) o += snprintf(b + o, sizeof b - o, i == 4 || i == 6 || i == 8 || i == 10 ? "-%02x" : "%02x", r[i]);
    k->guid = S(b, b + o);
  });
}

B ComputeNodeAABB(N* n, float* lo, float* hi) {
  float L[3] = {INFINITY, INFINITY, INFINITY}, H[3] = {-INFINITY, -INFINITY, -INFINITY};
  bool any = false;
  walk(n, [&](N* k) {
    for (G* g : k->geos) {
      float a[6], q[3];
      if (!bounds(g, a)) continue;
      for (int c = 0; c < 8; c++) {
        corner(a, c, q); xf(mat(g->m), q);
        for (N* u = k;; u = u->parent) { xf(mat(u->m), q); if (u == n) break; }
        for (int j = 0; j < 3; j++) L[j] = std::min(L[j], q[j]), H[j] = std::max(H[j], q[j]);
        any = true;
      }
    }
  });
  if (any) { memcpy(lo, L, sizeof L); memcpy(hi, H, sizeof H); }
  return any;
}
void NodeGeometryConvert2Triangle(N* n, B child) {
  static const uint16_t F[36] = {0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5};
  each(n, child, [](N* k) {
    for (G* g : k->geos) {
      float a[6];
      if (g->type == 13 || !bounds(g, a)) continue;
      g->type = 13; memset(g->p, 0, sizeof g->p); g->pts.resize(24);
      for (int c = 0; c < 8; c++) corner(a, c, &g->pts[c * 3]);
      g->idx.assign(F, F + 36);
    }
  });
}
void MoveTriangleMatrix2Vertex(N* n, B child) { each(n, child, [](N* k) { for (G* g : k->geos) bake(g); }); }
void MoveTriangleVertex2Origin(N* n, B child) {
  each(n, child, [](N* k) {
    for (G* g : k->geos) {
      float a[6], t[16];
      if (g->type != 13 || !bounds(g, a)) continue;
      memcpy(t, I, sizeof t);
      for (int j = 0; j < 3; j++) t[12 + j] = (a[j] + a[3 + j]) / 2;
      for (size_t i = 0; i < g->pts.size(); i++) g->pts[i] -= t[12 + i % 3];
      g->m = mul(t, mat(g->m));
    }
  });
}
void MergeNodeTriangle(N* n, B child) {
  each(n, child, [](N* k) {
    G* f = nullptr;
    for (size_t i = 0; i < k->geos.size();) {
      G* g = k->geos[i];
      if (g->type != 13) { i++; continue; }
      bake(g);
      if (!f) { f = g; i++; continue; }
      uint16_t base = f->pts.size() / 3;
      for (uint16_t x : g->idx) f->idx.push_back(base + x);
      f->pts.insert(f->pts.end(), g->pts.begin(), g->pts.end());
      f->nrm.insert(f->nrm.end(), g->nrm.begin(), g->nrm.end());
      f->uv.insert(f->uv.end(), g->uv.begin(), g->uv.end());
      k->geos.erase(k->geos.begin() + i); delete g;
    }
  });
}
void MergeNode(N* n) {
  for (N* k : n->kids) { gather(n, k, I); delete k; }
  n->kids.clear();
}
void DestroyOtherNode(N* n) {
  for (size_t i = 0; i < n->kids.size();) {
    N* k = n->kids[i];
    if (has(k, true)) { DestroyOtherNode(k); i++; }
    else { n->kids.erase(n->kids.begin() + i); delete k; }
  }
}
void MoveMaterialMatrix2Geometry(N*) {}

sqlite3* CreateSceDb(const C* fn) {
  sqlite3* db = nullptr;
  if (sqlite3_open_v2(u8(str(fn)).c_str(), &db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE, nullptr) == SQLITE_OK &&
      sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS mdl(md5 TEXT PRIMARY KEY, data BLOB);"
                       "CREATE TABLE IF NOT EXISTS node(id TEXT, type INTEGER, md5 TEXT); BEGIN", nullptr, nullptr, nullptr) == SQLITE_OK)
    return db;
  sqlite3_close(db);
  return nullptr;
}
B WriteNode2Mdl(sqlite3* db, N* n, C* md5) {
  W w; io(w, n);
  unsigned char d[16]; unsigned len = 0; char h[33];
  EVP_Digest(w.s.data(), w.s.size(), d, &len, EVP_md5(), nullptr);
  for (int i = 0; i < 16; i++) snprintf(h + 2 * i, 3, "%02x", d[i]);
  bool ok = run(db, "INSERT OR IGNORE INTO mdl VALUES(?, ?)", [&](sqlite3_stmt* st) {
    return !sqlite3_bind_text(st, 1, h, 32, SQLITE_TRANSIENT) && !sqlite3_bind_blob(st, 2, w.s.data(), w.s.size(), SQLITE_TRANSIENT); });
  if (ok) for (int i = 0; i <= 32; i++) md5[i] = h[i];
  return ok;
}
B WriteModel2Db(sqlite3* db, M* m) {
  bool ok = true;
  if (m->root) walk(m->root, [&](N* k) {
    C h[64] = {};
    bool geo = !k->geos.empty();
    if (geo) ok = WriteNode2Mdl(db, k, h) && ok;
    std::string dec = std::to_string(k->id);
    S id = k->guid.empty() ? S(dec.begin(), dec.end()) : k->guid;
    ok = run(db, "INSERT INTO node VALUES(?, ?, ?)", [&](sqlite3_stmt* st) {
      return !sqlite3_bind_text16(st, 1, id.c_str(), id.size() * 2, SQLITE_TRANSIENT) && !sqlite3_bind_int(st, 2, geo ? 6 : 1)
        && !sqlite3_bind_text16(st, 3, h, -1, SQLITE_TRANSIENT); }) && ok;
  });
  return ok;
}
B SaveAndFreeSceDb(sqlite3* db) {
  bool ok = sqlite3_exec(db, "COMMIT", nullptr, nullptr, nullptr) == SQLITE_OK;
  sqlite3_close(db);
  return ok;
}
}
