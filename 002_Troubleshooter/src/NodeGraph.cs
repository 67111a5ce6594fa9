/*
 * Asset, creatable from the editor menu, that holds a troubleshooting tree. GenerateNodeIDs walks
 * the tree depth-first, giving each node a dotted path ID and a type. GenerateJSON writes the root
 * node as indented JSON to a timestamped file in the application data folder.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "Troubleshooting_Graph", menuName = "Dorlenia/Troubleshooting Graph")]
public class NodeGraph : ScriptableObject
{
    public Dorlenia.Troubleshooter.Node rootNode;

    public void GenerateNodeIDs()
    {
        if(rootNode != null)
        {
            GenerateNodeID(rootNode, "1");
        }
    }

    private void GenerateNodeID(Dorlenia.Troubleshooter.Node node, string nodeID)
    {
        node.id = nodeID;
        if(node.answers.Length == 0)
        {
            node.nodeType = Dorlenia.Troubleshooter.NodeType.SOLUTION;
        } 
        else
        {
            node.nodeType = Dorlenia.Troubleshooter.NodeType.QUESTION;
        }

        for (int i = 0; i < node.answers.Length; i++)
        {
            // The child ID appends the 1-based answer position, so the second answer under "1.3"
            // gets "1.3.2".
            string childID = $"{nodeID}.{i + 1}";
            GenerateNodeID(node.answers[i].nextNode, childID);
        }
    }

    public void GenerateJSON()
    {
        string json = JsonUtility.ToJson(rootNode,true);
        // The timestamp reaches milliseconds, so each export gets its own file name.
        string path = System.IO.Path.Combine(Application.dataPath, $"{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fff}" + ".json");
        System.IO.File.WriteAllText(path, json);
        
        Debug.Log("Json file saved in " + path);
    }
}
