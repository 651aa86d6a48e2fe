/*
 * Adapts a user interface and a scale to the single device interface the batch workflow uses,
 * passing each call straight through.
 */
using System.Threading;
using MITEVEX.PaintScale.Domain;
using MITEVEX.PaintScale.Interfaces;
using MITEVEX.PaintScale.UserInterface;

namespace MITEVEX.PaintScale.Workflows
{ 
    public class WorkflowDevice : IWorkflowDevice
    {
        private IUserInterface _ui;
        private IScaleInterface _scale;

        public string ClientSource { get; } = "Facade";

        /// <summary>
        /// Only the UI is set here. Scale calls need Initialize first, because _scale is assigned
        /// nowhere else.
        /// </summary>
        public WorkflowDevice(IDesktopInterface ui)
        {
            _ui = ui;
        }

        public void FireAndForgetEvent(IUserEvent userEvent)
        {
            _ui.FireAndForgetEvent(userEvent);
        }

        public IUserCommand SendEventAndWaitForCommand(IUserEvent userEvent, CancellationToken token)
        {
            return _ui.SendEventAndWaitForCommand(userEvent, token);
        }

        public decimal GetChangeInWeight(decimal targetAmount)
        {
            return _scale.GetChangeInWeight(targetAmount);
        }

        public void EnterKeyPressMode()
        {
            _scale.EnterKeyPressMode();
        }

        /// <summary>
        /// A scale that is also an IUserInterface replaces _ui with a WorkflowDevicePipe built from
        /// the previous UI and the scale; calling Initialize again wraps the current _ui once more.
        /// </summary>
        public void Initialize(IScaleInterface scale)
        {
            switch (scale)
            {
                case IUserInterface ui:
                    _ui = new WorkflowDevicePipe(_ui, ui);
                    break;
            }
            _scale = scale;
        }

        public void SetIngredientWeight(decimal amount)
        {
            _scale.SetIngredientWeight(amount);
        }

        public void ResetScaleDisplay()
        {
            _scale.ResetScaleDisplay();
        }

        public decimal MaxWeight()
        {
            return _scale.MaxWeight();
        }

        public ScaleModel GetScaleModel ()
        {
            return _scale.GetScaleModel();
        }
    }
}
