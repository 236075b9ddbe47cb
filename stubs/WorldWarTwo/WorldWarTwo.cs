// Stand-in for an imported asset's WorldWarTwo namespace (not the asset): the hangar screens import
// it and take nothing from it.
namespace WorldWarTwo {}
