/*
 * The menu tree is filled with nodes that carry their AppModel in Tag. WinForms can add a node by
 * key, text and image indexes, but not with its Tag in the same call; this extension adds that
 * five-argument form, so a menu entry is created and tagged in one step.
 */
using System.Windows.Forms;

public static class TreeNodeCollectionExtensions
{
    /// <summary>
    /// Adds a node named key with the given text and image indexes, sets its Tag, and returns it.
    /// </summary>
    public static TreeNode Add(this TreeNodeCollection nodes, string key, string text, object tag, int imageIndex, int selectedImageIndex)
    {
        TreeNode node = nodes.Add(key, text, imageIndex, selectedImageIndex);
        node.Tag = tag;
        return node;
    }
}
