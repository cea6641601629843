/*
 * A debug tool that, when L is pressed, replaces all A* graphs with two tiled recast graphs, one
 * sized for humanoids and one for large units. It scans both and writes the serialized graph data
 * to disk. Both graphs only see colliders on layer 9 and differ in agent radius, height, climb,
 * slope and tile size. The result is saved both as base64 text and as raw bytes.
 */
using Pathfinding;
using System.IO;
using UnityEngine;

public class MapPathScanner : MonoBehaviour
{
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {

            // Clearing first means the saved data holds only these two graphs, which get indices 0
            // and 1 in the order they are added.
            AstarPath.active.data.graphs = System.Array.Empty<NavGraph>();

            var humanoid = AstarPath.active.data.AddGraph(typeof(RecastGraph)) as RecastGraph;
            if (humanoid != null)
            {
                humanoid.cellSize = 0.2f;

                humanoid.characterRadius = 0.4f;

                humanoid.colliderRasterizeDetail = 10;

                humanoid.editorTileSize = 45;

                // Only layer 9 is rasterized, and only from colliders, because meshes and terrain
                // are switched off below.
                humanoid.mask = 1 << 9;

                humanoid.contourMaxError = 2;

                humanoid.maxEdgeLength = 20;

                humanoid.maxSlope = 40;

                humanoid.minRegionSize = 100;

                humanoid.rasterizeColliders = true;

                humanoid.rasterizeMeshes = false;

                humanoid.rasterizeTerrain = false;

                humanoid.walkableHeight = 1.75f;

                humanoid.walkableClimb = 1;

                humanoid.useTiles = true;

                // Tile sizes are counted in cells: 45 cells of 0.2 make 9-unit tiles here, and 50
                // cells make 10-unit tiles for the large graph.
                humanoid.tileSizeX = 45;

                humanoid.tileSizeZ = 45;

                humanoid.name = "Humanoid";

                // Recomputes the graph's transform from the settings just set, before scanning.
                humanoid.CalculateTransform();
            }

            var large = AstarPath.active.data.AddGraph(typeof(RecastGraph)) as RecastGraph;
            if (large != null)
            {
                large.cellSize = 0.2f;



                // A larger radius keeps large units farther from walls and closes gaps that the
                // humanoid graph still allows.
                large.characterRadius = 1.5f;

                large.colliderRasterizeDetail = 10;

                large.editorTileSize = 50;

                large.mask = 1 << 9;

                large.contourMaxError = 2;

                large.maxEdgeLength = 20;

                large.maxSlope = 30;

                large.minRegionSize = 100;

                large.rasterizeColliders = true;

                large.rasterizeMeshes = false;

                large.rasterizeTerrain = false;

                large.walkableHeight = 2;

                large.walkableClimb = 0.5f;

                large.useTiles = true;

                large.tileSizeX = 50;

                large.tileSizeZ = 50;

                large.name = "Large Units";

                large.CalculateTransform();
            }

            // The scan is synchronous, so both graphs are complete before serialization below.
            AstarPath.active.Scan();



            var serializeSettings = new Pathfinding.Serialization.SerializeSettings();
            // Includes the scanned nodes, so loading the data needs no new scan.
            serializeSettings.nodes = true;

            // Get bytes and convert to string representation
            var bytes = AstarPath.active.data.SerializeGraphs(serializeSettings);
            var base64 = System.Convert.ToBase64String(bytes);

            // Save base64 string for copying
            File.WriteAllText(Path.Combine("C:/", "pathfindingbase64.txt"), base64);



            // Save raw bytes for bundle
            File.WriteAllBytes(Path.Combine("C:/", "01_Lvl1_Sparta_pathfind.bytes"), bytes);


            Debug.Log("Yay yay! i just wrote shit into C:/");
        }


    }
}
