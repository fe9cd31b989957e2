/*
 * Presenter contract that receives the view and a BundleSettingsModel through separate setters.
 */
using Mono.Unix;
using DbLayer.DTO;
using MediaBase.Core;

namespace BundleSettings {
	public interface IBundleSettingsPresenter
	{
		void SetView(IControllableBundleView view);
	    void SetModel(BundleSettingsModel model);
    }
}
