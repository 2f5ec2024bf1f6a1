/*
 * Draws an empty mesh, leaving an invisible graphic that still takes raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

public class TransparentGraphic : Graphic {
	protected override void OnPopulateMesh(VertexHelper vh) {
		vh.Clear();
	}
}
