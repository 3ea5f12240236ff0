namespace ValbeVan
{
    /// <summary>
    /// Everything the Editor drives: handlers and panels, called in the order they were added.
    /// </summary>
    public interface IHandler
    {
        void Setup();
        void StartInit();
        void FinishInit();
        void OnUpdate(float dt);
        void LoadSettings(EditorSettingsData settings);
        void SaveSettings(EditorSettingsData settings);
        void AssignDefaultSettings(EditorSettingsData settings);
        void FrameContentsChanged(int frameNum);
        void FrameNumChanged(int newFrameNum);
        void LayerContentsChanged(int layerNum);
        void LayerNumChanged(int layerNum);
        void Refresh();
    }
}
