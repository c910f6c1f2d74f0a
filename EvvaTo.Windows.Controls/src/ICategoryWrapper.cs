/*
 * Describes a wrapped category object with its items and enabled and empty flags, which public
 * callers only read, internal code can write, and a visitor can be accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EvvaTo.Windows.Controls {
    public interface ICategoryWrapper {
        System.Collections.IEnumerable CategoryItems { get; }
        bool IsEnabled { get; }
        Object SourceCategoryObject { get; }
        bool IsEmpty { get; }
    }

    internal interface IVisitableCategoryWrapper : ICategoryWrapper {
        /// <summary>
        /// Redeclares the public getters with setters so internal code can change these values.
        /// </summary>
        new System.Collections.IEnumerable CategoryItems { get; set; }
        new bool IsEnabled { get; set; }
        new bool IsEmpty { get; set; }
        void Accept(ICategoryWrapperVisitor visitor);
    }

    internal interface ICategoryWrapperVisitor {
        void Visit(IVisitableCategoryWrapper category);
    }
}
