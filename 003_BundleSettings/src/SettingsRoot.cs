/*
 * Builds the model for a bundle from the database and MediaBase client, creates the view and a
 * presenter joining them, then shows the view.
 */
using System;
using DbLayer.Interface;
using Gtk;
using MediaBase.Core;

namespace BundleSettings
{
    public class SettingsRoot
    {
        private readonly IBundleSettingsPresenter _presenter;

        public readonly IControllableBundleView View;
        
        public SettingsRoot(Guid bundleId, IDatabase db, IMediaBaseClient mbClient, bool enableTags)
        {
            var model = new BundleSettingsModel(bundleId, db, mbClient);

            View = new BundleSettingsView(enableTags);

            _presenter = new BundleSettingsPresenter(View, model);

            View.ShowView();
        }
    }
}
