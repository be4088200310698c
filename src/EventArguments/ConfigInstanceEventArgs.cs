/*
 * Event arguments that carry one InstanceConfigurations object to subscribed handlers.
 */
using Get.Front.RemarkedPlugin.Dtos;
using System;

namespace Get.Front.RemarkedPlugin.EventArguments
{
    public class ConfigInstanceEventArgs : EventArgs
    {
        public InstanceConfigurations Config { get; set; }
    }
}
