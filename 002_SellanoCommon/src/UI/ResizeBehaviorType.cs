/*
 * Nine named resize options covering growing, moving, centered moving and scaling up.
 */
namespace Sellano.Common.UI
{
	public enum ResizeBehaviorType
	{
		GrowRight,
		GrowDown,
		GrowRightAndDown,
		MoveRight,
		MoveDown,
		MoveRightAndDown,
		MoveCenterJustifiedHorizontal,
		MoveCenterJustifiedHorizontalAndDown,
		ScaleUp
	}
}
