/* The page script of the control's pages (QueryLayout, VisualBuilder, IconSelect): both
   directions of the page protocol. Plain ES5 for the control's browser engine. */
var sysproInterop = (function () {
    var pending = {};
    var requestCount = 0;
    var keyData = null;
    var layout = null;
    var unsaved = false;
    var selectedWidget = null;
    var selectedColumn = 0;
    var excludedNodes = ['SYSPROKeyData', 'CardsAvailable', 'LinksAvailable', 'TilesAvailable', 'ToolbarActions', 'HarmonyWidgetsAvailable', 'GridLists'];

    function parse(text) {
        if (typeof text !== 'string') { return text; }
        try { return JSON.parse(text); } catch (e) { return text; }
    }

    function each(list, action) {
        for (var i = 0; i < list.length; i++) { action(list[i], i); }
    }

    function all(selector, scope) {
        return (scope || document).querySelectorAll(selector);
    }

    function closest(element, className) {
        while (element && element.nodeType === 1) {
            if ((' ' + element.className + ' ').indexOf(' ' + className + ' ') >= 0) { return element; }
            element = element.parentNode;
        }
        return null;
    }

    function attr(element, name) {
        return element ? (element.getAttribute(name) || '') : '';
    }

    /* Sends one request to the C# side; the reply comes back through executeScript as
       sysproInterop.callbackReceived({OutputData, CallbackIndex}). */
    function request(model, callback) {
        requestCount++;
        model.CallbackIndex = 'request' + requestCount;
        model.CallbackMethod = 'sysproInterop.callbackReceived';
        pending[model.CallbackIndex] = callback;
        window.external.callFromScript(JSON.stringify(model));
        return model.CallbackIndex;
    }

    function callbackReceived(reply) {
        var callback = pending[reply.CallbackIndex];
        delete pending[reply.CallbackIndex];
        var output = parse(reply.OutputData);
        if (output && output.ErrorMessage) {
            reportError(output.ErrorMessage);
        } else if (callback) {
            callback(output);
        }
    }

    function interopCallbackReceived(reply) {
        delete pending[reply.CallbackIndex];
        var output = parse(reply.OutputData);
        reportError(output && output.ErrorMessage ? output.ErrorMessage : String(reply.OutputData));
    }

    function reportError(message) {
        var banner = document.getElementById('ux-error');
        if (!banner) {
            banner = document.createElement('div');
            banner.id = 'ux-error';
            banner.className = 'ux-error';
            document.body.insertBefore(banner, document.body.firstChild);
        }
        banner.textContent = message;
        log('Request failed: ' + message);
    }

    function log(message) {
        request({ Operation: 'logMessage', AdditionalField1: message });
    }

    function trigger(eventName, fields) {
        var model = { Operation: 'eventTrigged', AdditionalField1: eventName };
        for (var name in fields) { model[name] = fields[name]; }
        request(model);
    }

    /* Bound data: the host's XML as JSON, rooted at its root element (Fields); a field is
       addressed as Parent.Field and holds Value and optionally Caption, DataType and colours. */
    function rootOf(json) {
        var data = parse(json);
        for (var name in data) { return data[name]; }
        return null;
    }

    function fieldNode(data, path) {
        var node = data;
        each(path.split('.'), function (part) { node = node === null || node === undefined ? null : node[part]; });
        return node;
    }

    function valueOf(node) {
        return node !== null && typeof node === 'object' && !(node instanceof Array) ? node.Value : node;
    }

    function fieldElement(name) {
        return document.querySelector('[data-fieldpath="' + name + '"]') || document.querySelector('[data-fieldname="' + name + '"]');
    }

    function fillField(element, node) {
        if (node === null || node === undefined) { return; }
        if (element.className.indexOf('ux-listview') >= 0) { fillList(element.querySelector('.ux-list'), node.Value !== undefined ? node.Value : node); return; }
        if (typeof node !== 'object' || node instanceof Array) { node = { Value: node }; }
        var caption = element.querySelector('.ux-caption');
        var value = element.querySelector('.ux-value');
        var input = element.querySelector('.ux-input');
        var icon = element.querySelector('.ux-icon');
        if (node.Caption !== undefined && caption) { caption.textContent = node.Caption; }
        if (node.Value !== undefined) {
            if (element.className.indexOf('ux-sparkline') >= 0) {
                fillSeries(element.querySelector('.ux-series'), String(node.Value));
            } else if (input) {
                if (input.type === 'checkbox') { input.checked = node.Value === true || node.Value === 'true' || node.Value === 'Y'; } else { input.value = node.Value; }
            } else if (value && node.DataType === 'I') {
                value.innerHTML = '';
                var image = document.createElement('img');
                image.src = node.Value;
                value.appendChild(image);
            } else if (value) {
                value.textContent = node.Value;
            }
        }
        if (node.ValueColor && value) { value.style.color = node.ValueColor; }
        if (node.IconColor && icon) { icon.style.color = node.IconColor; }
    }

    /* A list's rows: an array, or the children of the bound node (an array child gives one row
       an item, as Json.NET writes repeated XML elements). */
    function fillList(list, node) {
        var rows = [];
        list.innerHTML = '';
        if (node instanceof Array) { rows = node; } else if (node && typeof node === 'object') {
            for (var child in node) { rows = rows.concat(node[child]); }
        } else { rows = [node]; }
        each(rows, function (row) {
            var item = document.createElement('li');
            var parts = [];
            if (row && typeof row === 'object') { for (var name in row) { parts.push(valueOf(row[name])); } } else { parts.push(row); }
            item.textContent = parts.join(' ');
            list.appendChild(item);
        });
    }

    function fillSeries(holder, values) {
        holder.innerHTML = '';
        each(values.split(','), function (text, index) {
            var bar = document.createElement('span');
            bar.className = 'ux-bar';
            bar.style.height = Math.max(2, Math.min(40, parseFloat(text) || 0)) + 'px';
            bar.setAttribute('data-index', index);
            bar.setAttribute('data-value', text);
            bar.title = text;
            holder.appendChild(bar);
        });
    }

    function bindData(json, scope, withPanels) {
        var model = parse(json);
        var holder = (model.ComponentName && document.getElementById(model.ComponentName)) || scope || document;
        var data = rootOf(model.DataIn);
        if (!data) { return; }
        function bindField(element) {
            if (attr(element, 'data-fieldpath')) { fillField(element, fieldNode(data, attr(element, 'data-fieldpath'))); }
        }
        each(all('[data-fieldpath]', holder), bindField);
        // The screen's off-canvas panels stand beside page-content and take the same data.
        if (withPanels) { each(all('.ux-offcanvas-holder [data-fieldpath]'), bindField); }
        if (data.SYSPROKeyData) {
            keyData = {};
            for (var name in data.SYSPROKeyData) { keyData[name] = valueOf(data.SYSPROKeyData[name]); }
            queryTiles(holder);
        }
        each(all('.ux-card', holder), function (card) {
            var path = attr(card, 'data-parentfieldpath');
            request({ Operation: 'queryForCard', FinalParameter: attr(card, 'data-cardtypedetail'), KeyFieldValue: JSON.stringify(String(valueOf(fieldNode(data, path)) || '')) },
                function (result) { callBind(attr(card, 'data-bindfunction'), result, card); });
        });
        each(all('.ux-harmony', holder), function (widget) { callBind(attr(widget, 'data-bindfunction'), data, widget); });
    }

    function queryTiles(holder) {
        var names = [], parameters = {}, types = {}, tiles = all('.ux-tile', holder);
        each(tiles, function (tile) {
            var id = attr(tile, 'data-tiletypedetail');
            names.push(id);
            types[id] = attr(tile, 'data-tiletypename');
            if (attr(tile, 'data-parameters') && attr(tile, 'data-parameters') !== 'null') { parameters[id] = attr(tile, 'data-parameters'); }
        });
        if (names.length === 0) { return; }
        request({ Operation: 'queryForTiles', Application: JSON.stringify(names), KeyField: 'COMQTL', KeyFieldValue: JSON.stringify(keyData),
            FinalParameter: JSON.stringify(parameters), AdditionalField1: JSON.stringify(types) },
            function (result) { each(tiles, function (tile) { callBind(attr(tile, 'data-bindfunction'), result, tile); }); });
    }

    function callBind(name, result, element) {
        if (name && typeof window[name] === 'function') { window[name](result, element); }
    }

    function fillGrid(json) {
        var model = parse(json);
        var grid = document.querySelector('[data-gridfield="' + model.FieldName + '"] .ux-grid');
        if (!grid) { return; }
        var body = grid.tBodies[0] || grid.appendChild(document.createElement('tbody'));
        if (!model.IsAppend) { body.innerHTML = ''; }
        each(gridRows(model.GridData || ''), function (cells) {
            var row = body.insertRow(-1);
            each(cells, function (text) { row.insertCell(-1).textContent = text; });
        });
    }

    function gridRows(text) {
        var rows = [];
        if (text.replace(/^\s+/, '').charAt(0) === '<') {
            var xml = new DOMParser().parseFromString(text, 'text/xml');
            each(xml.documentElement.children, function (row) {
                var cells = [];
                each(row.children, function (cell) { cells.push(cell.textContent); });
                rows.push(cells);
            });
        } else {
            each(text.split(/\r?\n/), function (line) { if (line) { rows.push(line.split(/[,\t]/)); } });
        }
        return rows;
    }

    function overlay(id, html) {
        closeOverlay(id);
        var holder = document.createElement('div');
        holder.id = id;
        holder.className = 'ux-overlay';
        holder.innerHTML = '<div class="ux-dialog">' + html + '</div>';
        document.body.appendChild(holder);
        return holder;
    }

    function closeOverlay(id) {
        var holder = document.getElementById(id);
        if (holder) { holder.parentNode.removeChild(holder); }
    }

    function escapeHtml(text) {
        var holder = document.createElement('span');
        holder.textContent = text === null || text === undefined ? '' : String(text);
        return holder.innerHTML.replace(/"/g, '&quot;');
    }

    function showMenu(id, html, x, y) {
        closeOverlay(id);
        var menu = document.createElement('div');
        menu.id = id;
        menu.className = 'ux-menu';
        menu.style.left = x + 'px';
        menu.style.top = y + 'px';
        menu.innerHTML = html;
        document.body.appendChild(menu);
    }

    /* The designer: the layout being built, its available fields and its widgets. */
    function newId() {
        return 'xxxxxxxx-xxxx-4xxx-yxxx-xxxxxxxxxxxx'.replace(/[xy]/g, function (c) {
            var r = Math.random() * 16 | 0;
            return (c === 'x' ? r : (r & 3 | 8)).toString(16);
        });
    }

    function listFields(node, found) {
        if (node instanceof Array) { each(node, function (item) { listFields(item, found); }); return found; }
        if (!node || typeof node !== 'object') { return found; }
        if (node.FieldPath) { found.push(node); return found; }
        for (var name in node) { if (excludedNodes.indexOf(name) < 0) { listFields(node[name], found); } }
        return found;
    }

    function ensureColumn(index) {
        while (layout.Columns.length <= index) {
            layout.Columns.push({ TypeName: 'Column', Index: layout.Columns.length, PrimaryStyle: 0, ResponsiveStyle: 3, Widgets: [] });
        }
        return layout.Columns[index];
    }

    function addField(field) {
        var column = ensureColumn(selectedColumn);
        var widget = { Id: newId(), TypeName: field.EntryField === 'true' ? 'EntryDataWidget' : 'DataWidget', Index: column.Widgets.length,
            FieldName: field.FieldPath.split('.').pop(), FieldPath: field.FieldPath, DataType: field.DataType || '',
            Caption: { Name: field.Caption || field.FieldPath, Visibility: true }, Value: { Name: '' }, Icon: {} };
        column.Widgets.push(widget);
        unsaved = true;
        request({ Operation: 'getHtmlFromModel', KeyField: 'Widget', FinalParameter: JSON.stringify(widget), KeyFieldValue: 'false',
            AdditionalField1: JSON.stringify(''), AdditionalField2: JSON.stringify('Inline'), AdditionalField3: JSON.stringify('None'),
            AdditionalField4: JSON.stringify(String(selectedColumn)) },
            function (html) {
                var holder = document.getElementById('col-' + selectedColumn);
                if (holder) { holder.insertAdjacentHTML('beforeend', html); }
                showUnsaved();
            });
        return widget;
    }

    function findWidget(id, remove) {
        var match = null;
        each(layout ? layout.Columns : [], function (column) {
            each(column.Widgets, function (widget, index) {
                if (!match && widget.Id === id) { match = widget; if (remove) { column.Widgets.splice(index, 1); } }
            });
        });
        return match;
    }

    function removeWidget(element) {
        findWidget(attr(element, 'data-id'), true);
        element.parentNode.removeChild(element);
        unsaved = true;
        showUnsaved();
    }

    function setWidgetIcon(name) {
        var widget = selectedWidget && findWidget(attr(selectedWidget, 'data-id'), false);
        if (!widget || !name) { return; }
        widget.Icon = { Name: name, Visibility: true };
        unsaved = true;
        showUnsaved();
    }

    function showUnsaved() {
        var marker = document.getElementById('ux-unsaved');
        if (marker) { marker.style.display = unsaved ? '' : 'none'; }
    }

    function listIcons(list) {
        request({ Operation: 'getIconsAvailable' }, function (icons) {
            list.innerHTML = '';
            each(icons, function (icon) {
                list.insertAdjacentHTML('beforeend', '<li class="ux-iconitem" data-name="' + escapeHtml(icon.Name) + '" data-description="' + escapeHtml(icon.Description) +
                    '"><span class="ux-icon ' + escapeHtml(icon.Name) + '"></span>' + escapeHtml(icon.Description) + '</li>');
            });
            list.style.display = '';
        });
    }

    function setColumns(json) {
        layout.Columns = parse(json);
        each(layout.Columns, function (column) {
            request({ Operation: 'getHtmlFromModel', KeyField: 'Column', FinalParameter: JSON.stringify(column) }, function (html) {
                var holder = document.getElementById('col-' + column.Index);
                if (holder) { holder.outerHTML = html; }
            });
        });
    }

    function designerAction(action) {
        if (action === 'selectIcon') { listIcons(document.getElementById('ux-iconlist')); return; }
        request({ Operation: action, Application: action === 'selectFile' ? 'AllFiles' : '' }, function (file) {
            if (file && !file.ErrorMessage) { setWidgetIcon(file.FilePath); }
        });
    }

    /* Calls from the C# side: CallIntoHtml runs "sysproInterop.callFromSYSPRO(name, data);". */
    var handlers = {
        executeScript: function (script) { (0, eval)(script); },
        bindDataTo: function (json) { bindData(json, document.getElementById('page-content'), true); },
        bindToolbar: function (json) { bindData(json, document.querySelector('.ux-toolbar')); },
        createGridList: fillGrid,
        refreshGridList: fillGrid,
        showPopupDialog: function (json) {
            var model = parse(json);
            overlay('ux-popupdialog', '<div class="ux-dialog-title">' + escapeHtml(model.Title) + '</div>' + model.HtmlContent);
        },
        showTaskDialog: function (json) {
            var task = parse(parse(json).HtmlContent);
            overlay('ux-taskdialog', '<div class="ux-dialog-title ' + escapeHtml(task.BackgroundColor) + '">' + escapeHtml(task.Title) + '</div><div><span class="ux-icon ' +
                escapeHtml(task.Icon) + ' ' + escapeHtml(task.IconColor) + '"></span><strong>' + escapeHtml(task.MainInstruction) + '</strong></div><div>' + task.Content +
                '</div><button type="button" class="ux-dialog-close">OK</button>');
        },
        showModalWindow: function (json) {
            var model = parse(json);
            overlay(model.ModalId, '<div id="' + escapeHtml(model.DivId) + '">' + model.HtmlContent + '</div><button type="button" class="ux-dialog-close">OK</button>');
        },
        showContextMenu: function (json) {
            var model = parse(json);
            showMenu('ux-contextmenu', model.HtmlContent, model.LocationX, model.LocationY);
        },
        setFocus: function (name) {
            var element = fieldElement(name);
            var input = element && (element.querySelector('.ux-input') || element.querySelector('button'));
            if (input) { input.focus(); }
        },
        setEnabled: function (json) {
            var model = parse(json);
            each(model.FieldNames, function (name) {
                var element = fieldElement(name);
                if (element) { each(all('input, select, textarea, button', element), function (input) { input.disabled = !model.Enable; }); }
            });
        },
        setFieldValue: function (json) {
            var model = parse(json);
            var element = fieldElement(model.ParentName + '.' + model.FieldName);
            if (!element) { return; }
            var node = {};
            node[model.PropertyName] = model.Value;
            fillField(element, node);
            if (model.PropertyName !== 'Value' && model.PropertyName !== 'Caption') { element.setAttribute('data-' + model.PropertyName.toLowerCase(), model.Value); }
        },
        createButtonOnEntryField: function (name) {
            var element = fieldElement(name);
            if (element && !element.querySelector('.ux-browse')) { element.insertAdjacentHTML('beforeend', '<button type="button" class="ux-browse">...</button>'); }
        },
        getVisualBuilderLayout: function () { return JSON.stringify(layout); },
        getUnsavedChanges: function () { return unsaved ? 'true' : 'false'; },
        setVisualBuilderLayout: setColumns
    };

    function callFromSYSPRO(name, data) {
        if (!handlers[name]) {
            log('Unknown call from the host: ' + name);
            return 'false';
        }
        var result = handlers[name](data);
        return result === undefined || result === null ? null : String(result);
    }

    /* Events from the page to the host. */
    function fieldId(element) {
        return attr(element, 'data-fieldpath') || attr(element, 'data-fieldname');
    }

    function onClick(e) {
        var target = e.target;
        var field = closest(target, 'ux-field');
        var item;
        if (!closest(target, 'ux-menu')) { closeOverlay('ux-contextmenu'); closeOverlay('ux-clipboardmenu'); }
        if (attr(target, 'data-designer') === 'remove') { removeWidget(closest(target, 'ux-widget')); return; }
        if (attr(target, 'data-designer')) { designerAction(attr(target, 'data-designer')); return; }
        if ((item = closest(target, 'ux-fielditem'))) { addField(parse(attr(item, 'data-field'))); return; }
        if ((item = closest(target, 'ux-iconitem'))) {
            if (document.body.className.indexOf('ux-designer') >= 0) { setWidgetIcon(attr(item, 'data-name')); } else { trigger('iconSelected', { Application: attr(item, 'data-name'), KeyField: attr(item, 'data-description') }); }
            return;
        }
        if (document.body.className.indexOf('ux-designer') >= 0) {
            if ((item = closest(target, 'ux-column'))) { selectedColumn = parseInt(attr(item, 'data-index'), 10) || 0; }
            if ((item = closest(target, 'ux-widget'))) {
                if (selectedWidget) { selectedWidget.className = selectedWidget.className.replace(' ux-selected', ''); }
                selectedWidget = item;
                item.className += ' ux-selected';
            }
            return;
        }
        if ((item = closest(target, 'ux-menuitem')) || (item = closest(target, 'ux-clipboarditem'))) {
            if (attr(item, 'data-clipboard')) { trigger('clipboardCommandCalled', { Application: attr(item, 'data-clipboard') }); } else { trigger('contextMenuItemClicked', { Application: attr(item, 'data-action') }); }
            closeOverlay('ux-contextmenu');
            closeOverlay('ux-clipboardmenu');
            return;
        }
        if ((item = closest(target, 'ux-popup-option'))) {
            each(all('.ux-popup-option'), function (option) { option.className = option.className.replace(' ux-selected', ''); });
            item.className += ' ux-selected';
            return;
        }
        if ((item = closest(target, 'ux-popup-button'))) { answerPopup(item); return; }
        if (closest(target, 'ux-dialog-close')) { closeOverlay(closest(target, 'ux-overlay').id); return; }
        if (closest(target, 'ux-browse')) {
            var input = field.querySelector('.ux-input');
            trigger('fieldBrowse', { Application: fieldId(field), KeyField: input ? input.value : '' });
            return;
        }
        if (closest(target, 'ux-smarttag')) {
            trigger('showSmartTag', { KeyField: attr(field, 'data-keyfield'), KeyFieldValue: field.querySelector('.ux-value').textContent, FinalParameter: fieldId(field) });
            return;
        }
        if ((item = closest(target, 'ux-link'))) {
            e.preventDefault();
            linkClicked(item, field);
            return;
        }
        if ((item = closest(target, 'ux-bar'))) {
            trigger('sparklineSeriesClick', { Application: attr(field, 'data-fieldname'), KeyField: attr(item, 'data-index'), KeyFieldValue: attr(item, 'data-value') });
            return;
        }
        if ((item = closest(target, 'ux-match'))) {
            var tool = closest(item, 'ux-toolitem');
            tool.querySelector('.ux-input').value = attr(item, 'data-id');
            item.parentNode.style.display = 'none';
            trigger('toolbarEvent', { Application: attr(tool, 'data-fieldname'), KeyField: '13' });
            return;
        }
        if ((item = closest(target, 'ux-dropdown-toggle'))) {
            var menu = item.parentNode.querySelector('.ux-dropdown-menu');
            menu.style.display = menu.style.display === 'none' ? '' : 'none';
            return;
        }
        if ((item = closest(target, 'ux-tool'))) {
            var fieldName = attr(closest(item, 'ux-toolitem'), 'data-fieldname');
            if (fieldName === 'FusionInternal.HelpTour') { toggle(document.getElementById('ux-helptour')); }
            trigger('toolbarEvent', { Application: fieldName, KeyField: '' });
            return;
        }
        if ((item = closest(target, 'ux-buttonwidget'))) {
            if (attr(item, 'data-offcanvas')) { toggle(document.querySelector('[data-offcanvasid="' + attr(item, 'data-offcanvas') + '"]')); }
            trigger('toolbarEvent', { Application: attr(item, 'data-fieldname') || attr(item, 'data-buttonid'), KeyField: attr(item, 'data-buttonid') });
            return;
        }
        if (closest(target, 'ux-offcanvas-close')) { closest(target, 'ux-offcanvas-holder').style.display = 'none'; return; }
        if ((item = closest(target, 'ux-tile'))) {
            trigger('tileClicked', { Application: attr(item, 'data-parentfieldpath'), KeyField: attr(item, 'data-parameters'), KeyFieldValue: attr(item, 'data-tiletypename'), FinalParameter: JSON.stringify(keyData) });
        }
    }

    function toggle(element) {
        if (element) { element.style.display = element.style.display === 'none' ? '' : 'none'; }
    }

    function linkClicked(link, field) {
        var action = attr(link, 'data-keyaction').toLowerCase();
        var value = link.textContent;
        if (action === 'openlink') {
            trigger('openLink', { KeyField: attr(link, 'data-keyfield'), KeyFieldValue: value });
        } else if (action === 'openfile') {
            request({ Operation: 'openFile', Application: value, KeyField: value.split('/').pop() });
        } else {
            trigger('hyperlinkClicked', { KeyField: attr(link, 'data-keyfield'), KeyFieldValue: value, FinalParameter: fieldId(field) });
        }
    }

    function answerPopup(button) {
        var dialog = closest(button, 'ux-popup');
        var selected = dialog.querySelector('.ux-popup-option.ux-selected') || dialog.querySelector('input[type=radio]:checked');
        var check = dialog.querySelector('input[type=checkbox]');
        trigger('popupDialogButtonClicked', { Application: JSON.stringify({ ButtonIdClicked: attr(button, 'data-buttonid'), OptionIdSelected: attr(selected, 'data-optionid'), CheckBoxChecked: !!(check && check.checked) }) });
        closeOverlay('ux-popupdialog');
    }

    function onChange(e) {
        var field = closest(e.target, 'ux-entry') || closest(e.target, 'ux-toolitem');
        if (field && closest(e.target, 'ux-input')) {
            trigger('fieldChange', { Application: fieldId(field), KeyField: e.target.type === 'checkbox' ? String(e.target.checked) : e.target.value });
        }
    }

    function onKey(e) {
        var input = closest(e.target, 'ux-input');
        var entry = closest(e.target, 'ux-entry');
        var tool = closest(e.target, 'ux-toolitem');
        if (!input) { return; }
        if (entry && e.type === 'keyup') { trigger('keyUp', { Application: fieldId(entry), KeyField: String(input.selectionStart), KeyFieldValue: String(e.keyCode) }); }
        if (entry && e.type === 'keydown') { trigger('keyDown', { Application: fieldId(entry), KeyField: String(e.keyCode), KeyFieldValue: input.value }); }
        if (tool && e.type === 'keyup') {
            if (e.keyCode === 13) {
                trigger('toolbarEvent', { Application: attr(tool, 'data-fieldname'), KeyField: '13' });
            } else if (attr(input, 'data-predictive') === 'True' && input.value) {
                request({ Operation: 'performPredictiveSearch', KeyField: attr(tool, 'data-fieldname').split('.').pop(), KeyFieldValue: input.value }, function (matches) {
                    var list = tool.querySelector('.ux-matches');
                    list.innerHTML = '';
                    each(matches, function (match) {
                        list.insertAdjacentHTML('beforeend', '<li class="ux-match" data-id="' + escapeHtml(match.Id) + '">' + escapeHtml(match.Id) + ' ' + escapeHtml(match.Description) + '</li>');
                    });
                    list.style.display = matches.length ? '' : 'none';
                });
            }
        }
    }

    function onFocus(e) {
        var entry = closest(e.target, 'ux-entry');
        if (entry && closest(e.target, 'ux-input')) { trigger('focus', { Application: fieldId(entry) }); }
    }

    function onContextMenu(e) {
        e.preventDefault();
        var html = '';
        each(['copy', 'cut', 'paste', 'undo', 'redo'], function (command) {
            html += '<li class="ux-clipboarditem" data-clipboard="' + command + '">' + command.charAt(0).toUpperCase() + command.substring(1) + '</li>';
        });
        showMenu('ux-clipboardmenu', '<ul>' + html + '</ul>', e.clientX, e.clientY);
    }

    function start() {
        document.addEventListener('click', onClick, false);
        document.addEventListener('change', onChange, false);
        document.addEventListener('keyup', onKey, false);
        document.addEventListener('keydown', onKey, false);
        document.addEventListener('focusin', onFocus, false);
        document.addEventListener('contextmenu', onContextMenu, false);
        if (document.body.className.indexOf('ux-iconpage') >= 0) { listIcons(document.getElementById('ux-iconlist')); }
        if (document.body.className.indexOf('ux-designer') >= 0) {
            request({ Operation: 'getModel', KeyField: '' }, function (model) { layout = model; });
            request({ Operation: 'getAvailableFields', KeyField: 'true' }, function (fields) {
                var list = document.getElementById('ux-fieldlist');
                each(listFields(fields, []), function (field) {
                    list.insertAdjacentHTML('beforeend', '<li class="ux-fielditem" data-field="' + escapeHtml(JSON.stringify(field)) + '">' + escapeHtml(field.Caption || field.FieldPath) + '</li>');
                });
            });
        }
    }

    if (document.readyState === 'loading') { document.addEventListener('DOMContentLoaded', start, false); } else { start(); }

    return {
        callFromSYSPRO: callFromSYSPRO,
        callbackReceived: callbackReceived,
        interopCallbackReceived: interopCallbackReceived,
        callHarmonyService: function (verb, method, parameters, callback) {
            return request({ Operation: 'callHarmonyService', KeyField: verb, KeyFieldValue: method, FinalParameter: parameters, AdditionalField1: JSON.stringify(keyData) }, callback);
        }
    };
})();

function sysproInteropFunction(script) {
    return eval(script);
}
