/* Stand-in for the custom Assimp build assimp-vc142-mt.dll, the part FbxHandler2 declares: flat
 * accessors over a scene that Debian's libassimp imported (aiScene*, aiMesh*, aiFace*, aiAnimMesh*
 * handles), built as libassimp-vc142-mt.so. It reads the structures of <assimp/scene.h> and calls no
 * libassimp function. BOOL results are ints; aiFace_GetIndex returns the index itself. */
#include <string.h>
#include <assimp/scene.h>

int aiScene_GetNumMeshes(const struct aiScene *s) { return s ? (int)s->mNumMeshes : 0; }
struct aiMesh *aiScene_GetMesh(const struct aiScene *s, int i) { return s && i >= 0 && (unsigned)i < s->mNumMeshes ? s->mMeshes[i] : 0; }
int aiScene_HasMaterials(const struct aiScene *s) { return s && s->mNumMaterials > 0; }
int aiScene_GetNumMaterials(const struct aiScene *s) { return s ? (int)s->mNumMaterials : 0; }
int aiScene_HasMeshes(const struct aiScene *s) { return s && s->mNumMeshes > 0; }
int aiScene_HasAnimation(const struct aiScene *s) { return s && s->mNumAnimations > 0; }
int aiScene_GetNumAnimations(const struct aiScene *s) { return s ? (int)s->mNumAnimations : 0; }

struct aiMesh *aiScene_GetMeshByName(const struct aiScene *s, const char *name)
{
    for (unsigned i = 0; s && name && i < s->mNumMeshes; i++)
        if (!strcmp(s->mMeshes[i]->mName.data, name))
            return s->mMeshes[i];
    return 0;
}

static int in(const struct aiMesh *m, int i) { return m && i >= 0 && (unsigned)i < m->mNumVertices; }

int aiMesh_VertexCount(const struct aiMesh *m) { return m ? (int)m->mNumVertices : 0; }
struct aiVector3D *aiMesh_GetVertex(const struct aiMesh *m, int i) { return in(m, i) ? &m->mVertices[i] : 0; }
int aiMesh_GetAnimMeshCount(const struct aiMesh *m) { return m ? (int)m->mNumAnimMeshes : 0; }
struct aiAnimMesh *aiMesh_GetAnimMesh(const struct aiMesh *m, int i) { return m && i >= 0 && (unsigned)i < m->mNumAnimMeshes ? m->mAnimMeshes[i] : 0; }
int aiMesh_GetMatrialIndex(const struct aiMesh *m) { return m ? (int)m->mMaterialIndex : -1; }
int aiMesh_HasNormals(const struct aiMesh *m) { return m && m->mNormals && m->mNumVertices > 0; }
int aiMesh_HasTangentsAndBitangents(const struct aiMesh *m) { return m && m->mTangents && m->mBitangents && m->mNumVertices > 0; }
int aiMesh_HasTextureCoords(const struct aiMesh *m, int set) { return m && set >= 0 && set < AI_MAX_NUMBER_OF_TEXTURECOORDS && m->mTextureCoords[set] && m->mNumVertices > 0; }
struct aiVector3D *aiMesh_GetNormal(const struct aiMesh *m, int i) { return in(m, i) && m->mNormals ? &m->mNormals[i] : 0; }
struct aiVector3D *aiMesh_GetTangent(const struct aiMesh *m, int i) { return in(m, i) && m->mTangents ? &m->mTangents[i] : 0; }
struct aiVector3D *aiMesh_GetBitangent(const struct aiMesh *m, int i) { return in(m, i) && m->mBitangents ? &m->mBitangents[i] : 0; }
/* The colour of vertex i in the first colour set. */
struct aiColor4D *aiMesh_GetVertexColor(const struct aiMesh *m, int i) { return in(m, i) && m->mColors[0] ? &m->mColors[0][i] : 0; }
int aiMesh_GetNumFaces(const struct aiMesh *m) { return m ? (int)m->mNumFaces : 0; }
struct aiFace *aiMesh_GetFace(const struct aiMesh *m, int i) { return m && i >= 0 && (unsigned)i < m->mNumFaces ? &m->mFaces[i] : 0; }

int aiFace_GetNumIndices(const struct aiFace *f) { return f ? (int)f->mNumIndices : 0; }
int aiFace_GetIndex(const struct aiFace *f, int i) { return f && i >= 0 && (unsigned)i < f->mNumIndices ? (int)f->mIndices[i] : 0; }

int aiAnimMesh_GetVerticesCount(const struct aiAnimMesh *a) { return a ? (int)a->mNumVertices : 0; }
struct aiVector3D *aiAnimMesh_GetVertex(const struct aiAnimMesh *a, int i) { return a && a->mVertices && i >= 0 && (unsigned)i < a->mNumVertices ? &a->mVertices[i] : 0; }
const char *aiAnimMesh_GetName(const struct aiAnimMesh *a) { return a ? a->mName.data : 0; }
float aiAnimMesh_GetWeight(const struct aiAnimMesh *a) { return a ? a->mWeight : 0; }
