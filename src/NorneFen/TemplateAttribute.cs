/*
 * A property attribute that can carry a template type; the parameterless constructor leaves
 * templateType null.
 */
using System;
using UnityEngine;

namespace NorneFen {
    public class TemplateAttribute : PropertyAttribute {
        public readonly Type templateType;

        public TemplateAttribute() {
            templateType = null;
        }
        
        public TemplateAttribute(Type templateType) {
            this.templateType = templateType;
        }
    }
}
