using System;

namespace Blur
{
    public delegate void SettingChangedEvent(Object value);
}
