/*
 * Frees the meshes used under a GameObject, including inactive children. Every MeshFilter and
 * SkinnedMeshRenderer is first detached from its shared mesh, along with a MeshCollider on the
 * same object. Each distinct mesh is then destroyed once, since one mesh can be shared by several
 * components. Other objects using those meshes lose them as well.
 */
using System.Linq;
using UnityEngine;

namespace FrameS{
    public static class DestroyModelMeshes{
        public static void DestroyMeshes(GameObject obj){
            System.Collections.Generic.List<Mesh> meshes = new System.Collections.Generic.List<Mesh>();
            MeshFilter[] meshFilters = obj.GetComponentsInChildren<MeshFilter>(true);
            foreach(MeshFilter mf in meshFilters){
                if(mf.sharedMesh != null){
                    meshes.Add(mf.sharedMesh);
                    mf.sharedMesh = null;
                    MeshCollider mc = mf.GetComponent<MeshCollider>();
                    if(mc != null){
                        mc.sharedMesh = null;
                    }
                }
            }
            SkinnedMeshRenderer[] skinnedMeshRends = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            foreach(SkinnedMeshRenderer smr in skinnedMeshRends){
                if(smr.sharedMesh != null){
                    meshes.Add(smr.sharedMesh);
                    smr.sharedMesh = null; 
                }
            }
             foreach(Mesh m in meshes.Distinct()){
                 Object.Destroy(m);
             }
        } 
    }  
}
