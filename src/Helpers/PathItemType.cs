namespace Get.Front.RemarkedPlugin.Helpers
{
    public enum PathItemType
    {
        FOLDER,
        FILE
    }
}
