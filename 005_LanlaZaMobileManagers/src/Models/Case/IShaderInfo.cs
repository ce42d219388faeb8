/*
 * Shader settings with a fixed type and adjustable opacity, compared through
 * IEquatable<IShaderInfo>.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models.Case
{
    public interface IShaderInfo : IEquatable<IShaderInfo>
    {
        MaterialShaderType ShaderType { get; }

        float Opacity { get; set; }  
    }
}
