// The namespace that the hangar screens import; the game declares nothing in it.
namespace WorldWarTwo {}
