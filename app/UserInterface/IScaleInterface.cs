/*
 * Operations on the physical scale: weight change against a target, display control, maximum
 * weight and model lookup.
 */
using MITEVEX.PaintScale.Domain;

namespace MITEVEX.PaintScale.UserInterface
{
	public interface IScaleInterface
	{

		decimal GetChangeInWeight(decimal targetAmount);

		void EnterKeyPressMode();

		void SetIngredientWeight(decimal amount);

		void ResetScaleDisplay();

		decimal MaxWeight();

		ScaleModel GetScaleModel();
	}
}
