/*
 * Hands the model's player objects to the view and copies each reported check toggle back onto the
 * model player with that id.
 */
using System.Linq;

namespace PlayersSelector
{
    public class Presenter
    {
        public Presenter(IView view, IModel model)
        {
            view.Players = model.Players;
            view.CheckedChanged += (sender, args) =>
            {
                model.Players.First(x => x.Id == args.Parameter.Item1).Checked = args.Parameter.Item2;
            };
        }
    }
}
