/*
 * Carries one area's character models, area type and right border x, all three required when
 * mapped; the constructor sets the same fields for instances built in code, and the properties
 * expose them read-only, though the list reference itself is shared.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Configs;
using Telreto.ProjectD.Framework.Events;
using Telreto.ProjectD.Framework.Interfaces;
using Telreto.ProjectD.Framework.Types;
using System.Collections.Generic;
using UnityEngine;

namespace Telreto.ProjectD.Framework.Models
{
  [Mappable]
  public class AreaModel
  {
    [MappingField("right_border_x", MappingFieldOption.Required)]
    private float _rightBorderX;
    [MappingField("characters", MappingFieldOption.Required)]
    private List<CharacterModel> _characterModels;
    [MappingField("area_type", MappingFieldOption.Required)]
    private AreaType _areaType;

    public AreaModel(List<CharacterModel> characterModels, AreaType areaType, float rightBorderX)
    {
      _characterModels = characterModels;
      _areaType = areaType;
      _rightBorderX = rightBorderX;
    }

    public float RightBorderX
    {
      get { return _rightBorderX; }
    }

    public List<CharacterModel> CharacterModels
    {
      get { return _characterModels; }
    }

    public AreaType AreaType
    {
      get { return _areaType; }
    }
  }
}
