using UnityEngine;

/// <summary>
/// This container allocated space based on proportions and fixed size hints to fill the space.
/// Item sizes are calculated based on defined size, % fill first and then by proportion.
/// Orientation can be horizontal or vertical. Items are laid out perpendicular to the container orientation, filling the size if required.
/// Spacing between items can be defined and margins can be provided.
/// Container can be set to fill all available space in which case its size will be controlled by its parent.
/// </summary>
[AddComponentMenu("2D Toolkit/UI/Core/tk2dUILayoutContainerSizer")]
public class tk2dUILayoutContainerSizer : tk2dUILayoutContainer {
	public bool horizontal;
	public float spacing = 0;
	public bool expand = true;
	public Vector2 margin = Vector2.zero;

	/// <summary>
	/// Sizes are set in two passes: fixed and percent items claim space first, and proportional
	/// items then share what remains.
	/// </summary>
	protected override void DoChildLayout() {
		int itemCount = layoutItems.Count;
		if (itemCount == 0)
			return;

		// remove margins
		float mainSpace = bMax.x - bMin.x - margin.x * 2;
		float perpenSpace = bMax.y - bMin.y - margin.y * 2;

		// Calculate available space for child items
		float space = (horizontal ? mainSpace : perpenSpace) - spacing * (itemCount - 1);

		// We're going to proportion size items based on their size hint.
		// Fixed size and % size take precendence and are deducted from the available space first.
		float totalSizeOfPercentElements = 1f;
		float availableSpace = space;
		float totalProportion = 0;
		float[] itemSpace = new float[itemCount];
		
		// First consume space by taking into account fixed size items and % size items
		for (int i = 0; i < itemCount; ++i)
		{
			tk2dUILayoutItem item = layoutItems[i];

			// If item size is fixed then take it away from the available space
			if (item.fixedSize)
			{
				itemSpace[i] = horizontal ? (item.layout.bMax.x - item.layout.bMin.x) : (item.layout.bMax.y - item.layout.bMin.y);
				availableSpace -= itemSpace[i];
			}
			// If item size is fraction then calculate the allocated size and take away from the available space
			else if (item.fillPercentage > 0) 
			{
				// Each percentage applies to the share not yet claimed by earlier percent items,
				// so two 50% items get 0.5 and then 0.25 of space.
				float p = (totalSizeOfPercentElements * item.fillPercentage) / 100.0f;
				itemSpace[i] = space * p;
				availableSpace -= itemSpace[i];
				totalSizeOfPercentElements -= p;
			}
			// Otherwise accumulate the total size proportion
			else {
				totalProportion += item.sizeProportion;
			}
		}

		// Second distribute size to remaining items, after % and fixed size elements have been taken into account
		for (int i = 0; i < itemCount; ++i)
		{
			tk2dUILayoutItem item = layoutItems[i];
			if (!item.fixedSize && item.fillPercentage <= 0) {
				// Proportional items split what fixed and percent items left over: 60 left with
				// proportions 1 and 2 gives 20 and 40.
				itemSpace[i] = availableSpace * item.sizeProportion / totalProportion;
			}
		}

		// Start positioning childen here...
		Vector3 min = Vector3.zero, max = Vector3.zero;
		float offs = 0.0f;

		// Find transform ref...
		Matrix4x4 itemTransform = transform.localToWorldMatrix;

		// innerSize starts with the margins and gaps along the main axis, and each item's size is
		// added to it in the loop below.
		if (horizontal)
		{
			// inner size is calculated by adding the spacing
			innerSize = new Vector2(2 * margin.x + spacing * (itemCount - 1), bMax.y - bMin.y);
		}
		else
		{
			// inner size is calculated by adding the spacing
			innerSize = new Vector2(bMax.x - bMin.x, 2 * margin.y + spacing * (itemCount - 1));
		}

		for (int i = 0; i < itemCount; ++i)
		{			
			tk2dUILayoutItem item = layoutItems[i];
			Matrix4x4 xform = transform.worldToLocalMatrix * item.gameObj.transform.localToWorldMatrix;

			if (horizontal)
			{
				// Perpendicular axis first for horizontals
				if (expand) {
					min.y = bMin.y + margin.y;
					max.y = bMax.y - margin.y;
				}
				else {
					min.y = xform.MultiplyPoint(item.layout.bMin).y;
					max.y = xform.MultiplyPoint(item.layout.bMax).y;			
				}

				// Main axis
				min.x = bMin.x + margin.x + offs;
				max.x = min.x + itemSpace[i];
			}
			else {
				// Perpendicular axis first for verticals
				if (expand) {
					min.x = bMin.x + margin.x;
					max.x = bMax.x - margin.x;
				}
				else {
					min.x = xform.MultiplyPoint(item.layout.bMin).x;
					max.x = xform.MultiplyPoint(item.layout.bMax).x;			
				}

				// Main axis
				max.y = bMax.y - margin.y - offs;
				min.y = max.y - itemSpace[i];
			}

			// Set Bounds
			item.layout.SetBounds(itemTransform.MultiplyPoint(min), itemTransform.MultiplyPoint(max));

			// Increment offset for next object
			offs += itemSpace[i] + spacing;

			if (horizontal)
			{
				innerSize.x = innerSize.x + itemSpace[i];
			}
			else
			{
				innerSize.y = innerSize.y + itemSpace[i];
			}
		}
	}
}
