/*
 * Describes one road segment template for LevelController; its length is the z extent of its
 * ground mesh, and below quality level 2 its high-quality child is destroyed.
 */
using UnityEngine;

public class LevelTile : MonoBehaviour {
    public GameObject forHighQuality;
    public MeshFilter tileGround;
    public int tileType;
    public int repeat;
    public int[] nextTileTypes;
    
    /// <summary>
    /// Cursor into nextTileTypes, used by LevelController.prepareTiles; it is not serialized, so it
    /// starts at 0.
    /// </summary>
    [System.NonSerialized]
    public int currentNextTileId;
    
    #region Init

    private void Awake() {
        if (DataController.instance.qualityLevel < 2 && forHighQuality != null)
            Destroy(forHighQuality);
    }

    #endregion
    
    #region Pro

    public float tileLength {
        get { return tileGround.sharedMesh.bounds.size.z; }
    }
    
    #endregion
}
